/*
 * Theme choices: light, dark, or follow the system, with explicit values 0 to 2.
 */
namespace Config
{
    public enum AppThemeType
    {
        Light = 0,
        Dark = 1,
        FollowSystem = 2
    }
}
