/*
 * Turns a word-processing document into page images by driving a COM automation server that is
 * chosen by ProgID. GetImages first runs the shared parameter check and copies the source into the
 * output folder. It then hands that copy to ConvertWordToImagesThroughWps, which opens it hidden,
 * may rewrite its page setup, exports a PDF, rasterises that PDF page by page and merges or splits
 * the page images to the requested size. Every COM object is released and the per-page folder is
 * deleted in a finally block. Failures inside the conversion are caught and mapped to an
 * OfficeHelperResultCode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper.Office.Word
{
    public class WordHelperByWps : IOfficeHelper
    {
        /// <summary>
        /// The ProgID passed to Type.GetTypeFromProgID on every conversion; it is fixed for the
        /// life of the instance.
        /// </summary>
        private readonly string _progId;

        public WordHelperByWps() : this("KWps.Application")
        {
        }

        /// <summary>
        /// progId: the word processor whose automation is used (WordHelperByOfficeInterop passes Word's).
        /// </summary>
        public WordHelperByWps(string progId)
        {
            _progId = progId;
        }

        /// <summary>
        /// On every failure path outputImages stays a new empty list. If the converter returns a
        /// null or empty list, its own result code is passed back unchanged.
        /// </summary>
        public OfficeHelperResultCode GetImages(string filePath, string outputPath, out List<string> outputImages,IOfficeConversionParameters conversionParameters)
        {
            outputImages = new List<string>();
            // The converter opens the copy rather than the original, so the file it edits and
            // exports sits inside outputPath.
            var resultCode = CopySource<WordConversionParameters>(this, filePath, outputPath, conversionParameters, out string tempFile);
            if (resultCode != OfficeHelperResultCode.Success)
            {
                return resultCode;
            }
            (List<string> outputImages, OfficeHelperResultCode resultCode) result = ConvertWordToImagesThroughWps((WordConversionParameters)conversionParameters, tempFile, outputPath, _progId);
            if (result.outputImages == null || result.outputImages.Count == 0)
            {
                return result.resultCode;
            }
            outputImages = result.outputImages;
            return OfficeHelperResultCode.Success;
        }

        /// <summary>
        /// Checks the arguments and that the parameters are TParameters, then copies the source into
        /// the output folder (tempFile) for the converter (this one and PptHelperByWps) to open.
        /// </summary>
        internal static OfficeHelperResultCode CopySource<TParameters>(IOfficeHelper helper, string filePath, string outputPath, IOfficeConversionParameters conversionParameters, out string tempFile) where TParameters : IOfficeConversionParameters
        {
            // tempFile is assigned up front so that it holds an empty string on each early return.
            tempFile = string.Empty;
            if (!helper.ParameterVerification(filePath, outputPath, conversionParameters,out var resultCode))
            {
                return resultCode;
            }
            // The type check runs only after the shared verification passes, and it lets the later
            // cast to WordConversionParameters succeed.
            if (conversionParameters is not TParameters)
            {
                return OfficeHelperResultCode.InconsistentRequestParameterTypes;
            }
            // The copy keeps the source file name, so its target is a file of that same name
            // inside outputPath.
            tempFile = Path.Combine(outputPath, Path.GetFileName(filePath));
            try
            {
                FileManager.CopyFile(filePath, tempFile);
            }
            catch (Exception e)
            {
                // Any exception from the copy, whatever its cause, is logged and reported as
                // FileOccupied.
                NLogHelper.LogError("文件复制失败", e);
                return OfficeHelperResultCode.FileOccupied;
            }
            return OfficeHelperResultCode.Success;
        }
        /// <summary>
        /// Despite its name, pptfile is the path of the document to open. With the default empty
        /// saveDirectory, temp.pdf and the images are resolved relative to the current directory.
        /// </summary>
        public static (List<string> outputImages,OfficeHelperResultCode resultCode) ConvertWordToImagesThroughWps(WordConversionParameters conversionParameters,string pptfile, string saveDirectory = "", string progId = "KWps.Application")
        {
            var outputWordImagePath = new List<string>();
            var tempPageDirectory = string.Empty;
            // A null type means the ProgID is not registered, so the method returns
            // OfflineAndWpsNotInstalled without creating any COM object.
            var type = Type.GetTypeFromProgID(progId);   
            if (type == null)
            {
                NLogHelper.LogDebug("type为null");
                return (null, OfficeHelperResultCode.OfflineAndWpsNotInstalled);
            }

            // Both are declared outside the try so the finally block can close and release
            // whatever was created before a failure.
            dynamic? wordApp = null;
            dynamic? document = null;
            try
            {
                wordApp = Activator.CreateInstance(type);
                if (wordApp == null)     
                {
                    NLogHelper.LogDebug("wordApp为null");
                    return (null, OfficeHelperResultCode.OfflineAndWpsNotInstalled);     
                }

                document = wordApp.Documents.Open(pptfile, Visible: false);     
                if (document == null)
                {
                    NLogHelper.LogDebug("document为null");
                    return (null, OfficeHelperResultCode.OfflineAndWpsNotInstalled);
                }
                // Automatic typesetting drops all margins and forces the page to exactly Width by
                // Height. When the page has no margin, it is shrunk by its margins instead; for
                // example, a width of 595 with left and right margins of 90 becomes (int)415
                // before the margins are zeroed. The sizes must be computed before the margins are
                // cleared, because reading them afterwards would subtract zero. When IsHasMargin
                // is true, the page setup is left as it is.
                if (conversionParameters.IsAutomaticTypesetting)
                {
                    document.PageSetup.LeftMargin = 0;
                    document.PageSetup.RightMargin = 0;
                    document.PageSetup.BottomMargin = 0;
                    document.PageSetup.TopMargin = 0;
                    document.PageSetup.PageHeight = conversionParameters.Height;
                    document.PageSetup.PageWidth = conversionParameters.Width;
                }
                else if (!conversionParameters.IsHasMargin)
                {
                    document.PageSetup.PageWidth = (int)(document.PageSetup.PageWidth -
                                                   document.PageSetup.LeftMargin -
                                                   document.PageSetup.RightMargin);
                    document.PageSetup.PageHeight = (int)(document.PageSetup.PageHeight -
                                                    document.PageSetup.TopMargin -
                                                    document.PageSetup.BottomMargin);
                    document.PageSetup.LeftMargin = 0;
                    document.PageSetup.RightMargin = 0;
                    document.PageSetup.BottomMargin = 0;
                    document.PageSetup.TopMargin = 0;
                }
                // The PDF has a fixed name inside saveDirectory and is not deleted in this method.
                var outputPdf = Path.Combine(saveDirectory,"temp.pdf");
                document.ExportAsFixedFormat(outputPdf, 17);
                // The export can return without producing a file, so the file's existence is
                // checked before rasterising.
                if (!File.Exists(outputPdf))
                {
                    NLogHelper.LogInfo("wordPdf文件不存在");
                    return (null, OfficeHelperResultCode.OtherError);
                }
                // tempPageDirectory is set here so that the finally block can remove the per-page
                // images even if a later step fails.
                var images = IOfficeHelper.GetImagesByPdfPerPage(outputPdf, saveDirectory,conversionParameters.Width, out tempPageDirectory);
                if (images.Count == 0)
                {
                    NLogHelper.LogInfo("GetImagesByPdfPerPage output empty");
                    return (null, OfficeHelperResultCode.OtherError);
                }

                // The page images are combined into outputs of the target Width and Height on a
                // white background, and each output path is appended to outputWordImagePath.
                var result = IOfficeHelper.MergeAndSplitImagesByStream(images, saveDirectory,outputWordImagePath, conversionParameters.Width, conversionParameters.Height, Color.White, true, "Word");
                if (result != OfficeHelperResultCode.Success)
                {
                    return (null, result);
                }
                NLogHelper.LogDebug("ConvertWordToImagesThroughWPS Success");

            }
            catch (COMException ex)
            {
                NLogHelper.LogError($"ConvertWordToImagesThroughWPS COMException:{ex.Message}", ex);
                // This one COM error code is reported as the server not being installed; every
                // other COM error becomes OtherError.
                if (ex.ErrorCode == -2147221164)
                {
                    return (null, OfficeHelperResultCode.OfflineAndWpsNotInstalled);
                }
                return (null, OfficeHelperResultCode.OtherError);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"ConvertWordToImagesThroughWPS Exception:{ex.Message}", ex);
                return (null, OfficeHelperResultCode.OtherError);
            }
            finally
            {   
                // Runs on every exit from the try, including its early returns, so the document
                // and application are always handed back.
                ReleaseDocument(document, wordApp);
                    
                // A failure to delete the folder is only logged, so a successful conversion still
                // returns its images.
                if (!string.IsNullOrWhiteSpace(tempPageDirectory) && Directory.Exists(tempPageDirectory))
                {   
                    try
                    {
                        Directory.Delete(tempPageDirectory, true);
                    }
                    catch (Exception e)
                    {
                        NLogHelper.LogError("Delete tempPageDirectory failed", e);
                    }
                }
            }
            // Reached only when the try block finishes without returning early and without an
            // exception.
            return (outputWordImagePath, OfficeHelperResultCode.Success);
        }
        
        /// <summary>
        /// Close(false) closes the document without saving, so any page setup changes never reach
        /// the copied file. A failure in Close is logged, and the method then goes on to Quit and
        /// the release calls.
        /// </summary>
        private static void ReleaseDocument(dynamic? document, dynamic? wordApp)
        {
            if (document != null)
            {
                try
                {
                    document.Close(false);
                }
                catch (Exception e)
                {
                    NLogHelper.LogError("Close document failed", e);
                }
            }

            if (wordApp != null)
            {
                wordApp.Quit();     
            }   
            // 释放 COM 对象
            if (document != null)
            {   
                Marshal.ReleaseComObject(document); 
            }
            if (wordApp != null)
            {   
                Marshal.ReleaseComObject(wordApp);
            }
        }

        /// <summary>
        /// Delegates to the shared check in IOfficeHelper; CopySource calls it through the
        /// interface before it copies anything.
        /// </summary>
        public bool ParameterVerification(string filePath, string outputPath, IOfficeConversionParameters conversionParameters,out OfficeHelperResultCode officeHelperResultCode)
        {
            return IOfficeHelper.ParameterVerificationCommon(filePath, outputPath, conversionParameters,out officeHelperResultCode);
        }
    }
}
