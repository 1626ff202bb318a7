/*
 * Holds one shared constant, a default widget duration of 10000.
 */
namespace Config
{
    public static class CommonProgramConfig
    {
        public const int DefaultWidgetDuration = 10000;
    }
}
