// Stand-in for the Windows Shell32 COM library ("Microsoft Shell Controls and Automation"), which
// is not a package: only ShellClass.NameSpace, Folder.ParseName and Folder.GetDetailsOf, as the
// program calls them. Column -1 (the item's info tip) is built from the file itself: its size and,
// for MP3 and WAV audio, its length read from the file's frames/header as H:MM:SS.
using System.IO;

namespace Shell32
{
    public class ShellClass
    {
        public Folder NameSpace(object dir)
        {
            var path = dir?.ToString();
            return Directory.Exists(path) ? new Folder(path) : null;
        }
    }

    public class Folder
    {
        private readonly string _path;

        internal Folder(string path)
        {
            _path = path;
        }

        public FolderItem ParseName(string name)
        {
            var full = System.IO.Path.Combine(_path, name);
            return File.Exists(full) || Directory.Exists(full) ? new FolderItem(full) : null;
        }

        /// <summary>0 = name, 1 = size, 27 = length, -1 = info tip (size and length lines).</summary>
        public string GetDetailsOf(object item, int column)
        {
            if (item is not FolderItem folderItem)
            {
                return string.Empty;
            }
            var info = new FileInfo(folderItem.Path);
            var length = info.Exists ? AudioLength.Read(info.FullName) : null;
            string lengthText = length.HasValue ? $"{(int)length.Value.TotalHours}:{length.Value.Minutes:00}:{length.Value.Seconds:00}" : string.Empty;
            switch (column)
            {
                case 0:
                    return folderItem.Name;
                case 1:
                    return info.Exists ? $"{Math.Ceiling(info.Length / 1024.0)} KB" : string.Empty;
                case 27:
                    return lengthText;
                case -1:
                    var tip = info.Exists ? $"Size: {Math.Ceiling(info.Length / 1024.0)} KB" : string.Empty;
                    return lengthText.Length > 0 ? tip + "\r\nLength: " + lengthText : tip;
                default:
                    return string.Empty;
            }
        }
    }

    public class FolderItem
    {
        internal FolderItem(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);
    }

    internal static class AudioLength
    {
        private static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        private static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };
        private static readonly int[] Mpeg1Rates = { 44100, 48000, 32000, 0 };

        public static TimeSpan? Read(string path)
        {
            try
            {
                var data = File.ReadAllBytes(path);
                var ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
                return ext == ".wav" ? Wav(data) : ext == ".mp3" ? Mp3(data) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static TimeSpan? Wav(byte[] d)
        {
            if (d.Length < 44 || d[0] != 'R' || d[8] != 'W')
            {
                return null;
            }
            int byteRate = BitConverter.ToInt32(d, 28);
            // Walk the chunks to the "data" chunk, whose size over the byte rate is the length.
            for (int p = 12; p + 8 <= d.Length;)
            {
                int size = BitConverter.ToInt32(d, p + 4);
                if (d[p] == 'd' && d[p + 1] == 'a' && d[p + 2] == 't' && d[p + 3] == 'a')
                {
                    return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : null;
                }
                p += 8 + size + (size & 1);
            }
            return null;
        }

        private static TimeSpan? Mp3(byte[] d)
        {
            int p = 0;
            if (d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
            {
                // ID3v2 size is four 7-bit bytes, plus the 10-byte header.
                p = 10 + ((d[6] & 0x7f) << 21 | (d[7] & 0x7f) << 14 | (d[8] & 0x7f) << 7 | (d[9] & 0x7f));
            }
            for (; p + 4 < d.Length; p++)
            {
                if (d[p] != 0xff || (d[p + 1] & 0xe6) != 0xe2)
                {
                    continue; // not a layer III frame sync
                }
                bool mpeg1 = (d[p + 1] & 0x18) == 0x18;
                int version = (d[p + 1] >> 3) & 3; // 3 = MPEG1, 2 = MPEG2, 0 = MPEG2.5
                int kbps = (mpeg1 ? Mpeg1Layer3Kbps : Mpeg2Layer3Kbps)[d[p + 2] >> 4];
                int rate = Mpeg1Rates[(d[p + 2] >> 2) & 3] / (version == 3 ? 1 : version == 2 ? 2 : 4);
                if (kbps == 0 || rate == 0 || version == 1)
                {
                    continue;
                }
                int samplesPerFrame = mpeg1 ? 1152 : 576;
                bool mono = (d[p + 3] >> 6) == 3;
                int xing = p + 4 + (mpeg1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
                if (xing + 12 <= d.Length && (Tag(d, xing, "Xing") || Tag(d, xing, "Info")) && (d[xing + 7] & 1) == 1)
                {
                    // VBR header: the frame count gives the exact length.
                    int frames = d[xing + 8] << 24 | d[xing + 9] << 16 | d[xing + 10] << 8 | d[xing + 11];
                    return TimeSpan.FromSeconds((double)frames * samplesPerFrame / rate);
                }
                // Constant bit rate: audio bytes over bytes per second.
                return TimeSpan.FromSeconds((d.Length - p) * 8.0 / (kbps * 1000.0));
            }
            return null;
        }

        private static bool Tag(byte[] d, int at, string tag) =>
            d[at] == tag[0] && d[at + 1] == tag[1] && d[at + 2] == tag[2] && d[at + 3] == tag[3];
    }
}
