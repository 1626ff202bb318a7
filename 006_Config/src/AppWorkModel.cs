/*
 * Three work modes with explicit numeric values 0, 1 and 2.
 */
namespace Config
{
    public enum AppWorkModel
    {
        Async = 0,
        Local = 1,
        Demo = 2
    }
}
