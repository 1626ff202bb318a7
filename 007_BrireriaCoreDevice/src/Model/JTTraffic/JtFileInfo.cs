/*
 * Holds the result of a file listing: the file names, which start as an empty array rather than
 * null, and a success flag.
 */
using System;

namespace Brireria.Core.Device.Model.JTTraffic
{
    public class JtFileInfo
    {
        public JtFileInfo()
        {
            FileNames = Array.Empty<string>();
        }
        /// <summary>
        /// 文件列表
        /// </summary>
        public string[] FileNames { get; set; }

        public bool IsSuccess { get; set; }
    }
}
