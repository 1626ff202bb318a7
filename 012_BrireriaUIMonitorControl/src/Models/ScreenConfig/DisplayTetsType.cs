namespace Brireria.UI.MonitorControl.Models.ScreenConfig
{
    /// <summary>
    /// The test patterns of the screen self-test (the command parameter is the number).
    /// </summary>
    public enum DisplayTetsType
    {
        Red,
        Green,
        Blue,
        WathetBlue,
        Yellow,
        Purple,
        White,
        RedLRGradient,
        GreenLRGradient,
        BlueLRGradient,
        WhiteLRGradient,
        RedTBGradient,
        GreenTBGradient,
        BlueTBGradient,
        WhiteTBGradient,
        VerGrid,
        HorGrid,
        LeftTopToRightBottomGrid,
        LeftBottomToRightTopGrid
    }
}
