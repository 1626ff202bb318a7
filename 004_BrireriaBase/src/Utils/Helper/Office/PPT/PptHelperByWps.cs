using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper.Office.Word;

namespace Brireria.Base.Utils.Helper.Office.PPT
{
    /// <summary>
    /// Converts a slide deck to one PNG per slide (1.png, 2.png, ...) through the WPS presentation
    /// application's automation, requiring PptConversionParameters.
    /// </summary>
    public class PptHelperByWps : IOfficeHelper
    {
        /// <summary>
        /// ProgID of the presentation application that is automated.
        /// </summary>
        protected virtual string ProgId => "KWpp.Application";

        /// <summary>
        /// On failure, outputImages holds only the images written before the error occurred.
        /// </summary>
        public OfficeHelperResultCode GetImages(string filePath, string outputPath, out List<string> outputImages, IOfficeConversionParameters conversionParameters)
        {
            // Assigned first so the out list is non-null on every return path.
            outputImages = new List<string>();
            // The deck is opened from the copy in tempFile. Any non-success code from the copy or
            // its checks is returned unchanged.
            var resultCode = WordHelperByWps.CopySource<PptConversionParameters>(this, filePath, outputPath, conversionParameters, out string tempFile);
            if (resultCode != OfficeHelperResultCode.Success)
            {
                return resultCode;
            }

            // Null when the ProgID is not registered, which is reported as the application not
            // being installed.
            var type = Type.GetTypeFromProgID(ProgId);
            if (type == null)
            {
                return OfficeHelperResultCode.OfflineAndWpsNotInstalled;
            }
            dynamic? app = null;
            dynamic? presentation = null;
            try
            {
                app = Activator.CreateInstance(type);
                if (app == null)
                {
                    return OfficeHelperResultCode.OfflineAndWpsNotInstalled;
                }
                // ReadOnly, Untitled, WithWindow (0 = false)
                presentation = app.Presentations.Open(tempFile, -1, 0, 0);
                int count = presentation.Slides.Count;
                // Slide indexes start at 1 in the automation model, and each image is named after
                // its slide index.
                for (int i = 1; i <= count; i++)
                {
                    string image = Path.Combine(outputPath, $"{i}.png");
                    presentation.Slides[i].Export(image, "PNG");
                    outputImages.Add(image);
                }
                // A deck with no slides is reported as OtherError.
                return outputImages.Count > 0 ? OfficeHelperResultCode.Success : OfficeHelperResultCode.OtherError;
            }
            catch (COMException ex)
            {
                NLogHelper.LogError($"{GetType().Name} COMException:{ex.Message}", ex);
                // Both this code and OfflineAndWpsNotInstalledExcetionCode map to
                // OfflineAndWpsNotInstalled. Every other COM error maps to OtherError.
                return ex.ErrorCode == IOfficeHelper.OfflineAndWpsNotInstalledExcetionCode || ex.ErrorCode == unchecked((int)0x80040154)
                    ? OfficeHelperResultCode.OfflineAndWpsNotInstalled
                    : OfficeHelperResultCode.OtherError;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"{GetType().Name} Exception:{ex.Message}", ex);
                return OfficeHelperResultCode.OtherError;
            }
            finally
            {
                // Runs on every path, including early returns. The presentation is closed and
                // released before the application quits.
                if (presentation != null)
                {
                    presentation.Close();
                    Marshal.ReleaseComObject(presentation);
                }
                if (app != null)
                {
                    app.Quit();
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        public bool ParameterVerification(string filePath, string outputPath, IOfficeConversionParameters conversionParameters, out OfficeHelperResultCode officeHelperResultCode)
        {
            return IOfficeHelper.ParameterVerificationCommon(filePath, outputPath, conversionParameters, out officeHelperResultCode);
        }
    }
}
