/*
 * Formats a byte count in binary steps of 1024 as B, KB, MB or GB with two decimals; e.g. 1536
 * gives 1.50 KB and 1023 gives 1023 B. The decimal separator follows the current culture.
 */
namespace Brireria.Base.Utils.Helper;

public static class ByteConverter
{
    public static String FormatBytes(long bytes)
    {
        if (bytes < 1024)
        {
            return bytes + " B";
        }

        // 小于1024KB，显示为KB
        double kiloBytes = bytes / 1024.0;
        if (kiloBytes < 1024)
        {
            return string.Format("{0:0.00} KB", kiloBytes);
        }

        // 小于1024MB，显示为MB
        double megaBytes = kiloBytes / 1024.0;
        if (megaBytes < 1024)
        {
            return string.Format("{0:0.00} MB", megaBytes);
        }

        // 大于等于1024MB，显示为GB
        double gigaBytes = megaBytes / 1024.0;
        return string.Format("{0:0.00} GB", gigaBytes);
    }
}
