/*
 * Carries the outcome of one office-to-images conversion: the result code, the ordered image
 * paths, and a header image path that only the Excel path fills.
 */
using Brireria.Base.Utils.Helper.Office;
using System.Collections.Generic;

namespace Brireria.UI.Program.Helper
{
    public class OfficeConvertImageGroupResult
    {
        public List<string> ImagePaths { get; }

        public string Header { get; }

        public OfficeHelperResultCode Code { get; }

        public OfficeConvertImageGroupResult(OfficeHelperResultCode code, List<string> imagePaths, string header)
        {
            ImagePaths = imagePaths;
            Header = header;
            Code = code;
        }
    }
}
