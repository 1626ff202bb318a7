/*
 * Reads a media file's duration as an H:MM:SS string, either from the Windows shell folder details
 * or from the stderr of a bundled ffmpeg.exe run with -i, stores it in one field and returns the
 * same instance so the call can be chained into ConverteToMillSecond or ToString. The shell read
 * always overwrites the stored time, possibly with an empty string; the ffmpeg read overwrites it
 * only when stderr has content.
 */
using Shell32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using WinForms = System.Windows.Forms;

namespace Brireria.Base.Utils.Helper;

public class AudioHelper
{
    private string _songTime;

    public AudioHelper GetMP3Duration(string filePath)
    {
        var file = Path.GetDirectoryName(filePath);
        var fileName = Path.GetFileName(filePath);
        Folder objFolder = (new ShellClass()).NameSpace(file);
        FolderItem folitem = objFolder.ParseName(fileName);
        // Detail index -1 asks the shell for the item's info tip text; the regex then takes the
        // first H:MM:SS with a single-digit hour from it, or an empty string if there is none.
        var duration = objFolder.GetDetailsOf(folitem, -1);
        _songTime = Regex.Match(duration, @"\d:\d{2}:\d{2}").Value;
        return this;
    }

    public int ConverteToMillSecond()
    {
        // Expects H:MM:SS; for example 1:02:03 gives (3600 + 120 + 3) * 1000 = 3723000 ms. No
        // stored time gives 0.
        if (string.IsNullOrEmpty(_songTime)) return 0;
        var timeArr = _songTime.Split(':');
        var time = (Convert.ToInt32(timeArr[0]) * 60 * 60 + Convert.ToInt32(timeArr[1]) * 60 + Convert.ToInt32(timeArr[2])) * 1000;
        return time;
    }

    public override string ToString()
    {
        return _songTime;
    }

    /// <summary>
    /// 使用ffmpeg.exe获取媒体文件播放时长
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public AudioHelper GetMP3DurationByffmpeg(string filePath)
    {
        using (var p = new Process())
        {
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.ErrorDialog = false;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.FileName = Path.Combine(WinForms.Application.StartupPath, "VideoConverter", "ffmpeg.exe");
            p.StartInfo.ArgumentList.Add("-i");
            p.StartInfo.ArgumentList.Add(filePath ?? string.Empty);

            p.Start();
            var errs = p.StandardError;

            // Waits at most one second, then reads stderr to its end, which blocks until ffmpeg
            // closes that stream.
            p.WaitForExit(1000);
            string stdErr = errs.ReadToEnd();
            if (!string.IsNullOrEmpty(stdErr))
            {
                // Takes the eight characters after "Duration: ", so fractional seconds are
                // dropped; 00:03:25.40 yields 00:03:25. Without an H:MM:SS there the time is empty.
                stdErr = stdErr.Substring(stdErr.IndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);

                _songTime = Regex.Match(stdErr, @"\d+:\d{2}:\d{2}").Value;
            }
        }

        return this;
    }
}
