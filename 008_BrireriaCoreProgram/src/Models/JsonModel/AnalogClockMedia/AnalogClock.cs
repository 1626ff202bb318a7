using System;
using System.IO;

namespace Brireria.Core.Program.Models.JsonModel.AnalogClockMedia
{
    /// <summary>
    /// Metadata of an analog clock: the dial and hand images (file names in BackgroundImgPath),
    /// its time zone and GMT offset.
    /// </summary>
    public class AnalogClock
    {
        /// <summary>
        /// Folder of the clock images shipped with the program.
        /// </summary>
        public static string BackgroundImgPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "AnalogClock");

        public ClockImage Background { get; set; } = new();

        public ClockImage HourHand { get; set; } = new();

        public ClockImage MinuteHand { get; set; } = new();

        public ClockImage SecondHand { get; set; } = new();

        /// <summary>
        /// The dial and hands are images rather than drawn.
        /// </summary>
        public bool Useimg { get; set; }

        public ClockScale HourScale { get; set; } = new();

        public string TimeZone { get; set; }

        public string Gmt { get; set; }
    }

    /// <summary>
    /// The hour marks of the dial and their text style.
    /// </summary>
    public class ClockScale
    {
        public RichText.TextProperty TextAttributes { get; set; } = new();

        /// <summary>
        /// Colour of the hour marks; the text colour falls back to it.
        /// </summary>
        public string Color { get; set; }
    }

    public class ClockImage
    {
        public string Drawable { get; set; }

        /// <summary>
        /// Whether the hand is shown (used for the second hand).
        /// </summary>
        public bool? IsEnable { get; set; }
    }
}
