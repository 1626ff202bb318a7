using System.Collections.Generic;

namespace Brireria.Base.Utils.Helper.Office.Word
{
    /// <summary>
    /// The same conversion as WordHelperByWps (export to PDF, render the pages, split to the
    /// output size), through Microsoft Word's automation.
    /// </summary>
    public class WordHelperByOfficeInterop : IOfficeHelper
    {
        private readonly WordHelperByWps _helper = new WordHelperByWps("Word.Application");

        public OfficeHelperResultCode GetImages(string filePath, string outputPath, out List<string> outputImages, IOfficeConversionParameters conversionParameters)
        {
            return _helper.GetImages(filePath, outputPath, out outputImages, conversionParameters);
        }

        public bool ParameterVerification(string filePath, string outputPath, IOfficeConversionParameters conversionParameters, out OfficeHelperResultCode officeHelperResultCode)
        {
            return _helper.ParameterVerification(filePath, outputPath, conversionParameters, out officeHelperResultCode);
        }
    }
}
