// Stand-in for the MediaToolkit library (not served by the package registry): the members the
// program calls (Engine.GetMetadata, Engine.CustomCommand, MediaFile, Metadata, VideoData).
// Like the library, it runs the ffmpeg executable and reads what ffmpeg prints; ffmpeg is looked
// for in FFMPEG_PATH, then beside the program (VideoConverter/ffmpeg[.exe]), then on PATH.
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using MediaToolkit.Model;

namespace MediaToolkit
{
    public class Engine : IDisposable
    {
        private readonly string _ffmpegPath;

        public Engine() : this(FindFfmpeg())
        {
        }

        public Engine(string ffmpegPath)
        {
            _ffmpegPath = ffmpegPath;
        }

        /// <summary>Fills mediaFile.Metadata from the header that ffmpeg prints for the input.</summary>
        public void GetMetadata(MediaFile mediaFile)
        {
            if (!File.Exists(mediaFile.Filename))
            {
                throw new FileNotFoundException("Input file not found", mediaFile.Filename);
            }
            string output = Run($"-hide_banner -i \"{mediaFile.Filename}\"");
            mediaFile.Metadata = Metadata.Parse(output);
        }

        /// <summary>Runs ffmpeg with the arguments given, waiting until it ends.</summary>
        public void CustomCommand(string ffmpegCommand)
        {
            Run("-y " + ffmpegCommand);
        }

        private string Run(string arguments)
        {
            if (string.IsNullOrEmpty(_ffmpegPath) || !File.Exists(_ffmpegPath))
            {
                throw new FileNotFoundException("ffmpeg was not found (set FFMPEG_PATH or put ffmpeg on PATH)", "ffmpeg");
            }
            using var process = new Process();
            process.StartInfo = new ProcessStartInfo(_ffmpegPath, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            process.Start();
            var stdout = process.StandardOutput.ReadToEndAsync();
            string stderr = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return stderr + stdout.Result;
        }

        /// <summary>
        /// Unlike MediaToolkit, whose default Engine unpacks the ffmpeg it carries inside the
        /// library, this stub only looks for an ffmpeg already installed. It tries FFMPEG_PATH,
        /// then the program folder, then each PATH entry. When none exists it keeps an empty path,
        /// so every later Run throws FileNotFoundException.
        /// </summary>
        private static string FindFfmpeg()
        {
            string exe = OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg";
            var candidates = new List<string>();
            var env = Environment.GetEnvironmentVariable("FFMPEG_PATH");
            if (!string.IsNullOrEmpty(env))
            {
                candidates.Add(env);
            }
            candidates.Add(Path.Combine(AppContext.BaseDirectory, "VideoConverter", exe));
            candidates.Add(Path.Combine(AppContext.BaseDirectory, exe));
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                candidates.Add(Path.Combine(dir, exe));
            }
            return candidates.FirstOrDefault(File.Exists) ?? string.Empty;
        }

        public void Dispose()
        {
        }
    }
}

namespace MediaToolkit.Model
{
    public class MediaFile
    {
        public string Filename { get; set; }

        public Metadata Metadata { get; internal set; }
    }

    public class Metadata
    {
        public TimeSpan Duration { get; internal set; }

        public VideoData VideoData { get; internal set; }

        internal static Metadata Parse(string ffmpegOutput)
        {
            var metadata = new Metadata();
            var duration = Regex.Match(ffmpegOutput, @"Duration: (\d+:\d{2}:\d{2}(\.\d+)?)");
            if (duration.Success)
            {
                metadata.Duration = TimeSpan.Parse(duration.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            // e.g. "Stream #0:0(und): Video: h264 (High), yuv420p, 1920x1080 [SAR 1:1 DAR 16:9], 25 fps"
            var video = Regex.Match(ffmpegOutput, @"Stream #\S+.*?: Video: (.*)");
            if (video.Success)
            {
                var size = Regex.Match(video.Groups[1].Value, @"\b(\d{2,5}x\d{2,5})\b");
                var fps = Regex.Match(video.Groups[1].Value, @"([\d.]+) fps");
                metadata.VideoData = new VideoData
                {
                    FrameSize = size.Success ? size.Groups[1].Value : null,
                    Fps = fps.Success ? double.Parse(fps.Groups[1].Value, CultureInfo.InvariantCulture) : 0
                };
            }
            return metadata;
        }
    }

    public class VideoData
    {
        public string FrameSize { get; internal set; }

        public double Fps { get; internal set; }
    }
}
