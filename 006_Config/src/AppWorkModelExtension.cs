/*
 * Maps the Async, Local and Demo work models to their Chinese display labels, and falls back to
 * the enum name for any other value.
 */
namespace Config
{
    public static class AppWorkModelExtension
    {
        public static string GetAppWorkModelName(this AppWorkModel appWorkModel)
        {
            switch (appWorkModel)
            {
                case AppWorkModel.Async:
                    return "异步模式";
                case AppWorkModel.Local:
                    return "本机模式";
                case AppWorkModel.Demo:
                    return "演示模式";
                default:
                    return appWorkModel.ToString();
            }
        }
    }
}
