/*
 * Converts a widget's Word, Excel or PowerPoint source into an ordered list of image files,
 * reusing images already present in a cache folder keyed per document. OfficeToImageGroup resolves
 * the widget's OfficeData, marks analysis as in progress, and dispatches by office type to a
 * method that runs the synchronous conversion through TaskAsyncHelper. Each synchronous path tries
 * GetCacheOfficeResult before calling an IOfficeHelper, and Word and PowerPoint fall back from WPS
 * to Office Interop. Results return through one callback that updates OfficeData on the UI
 * dispatcher and publishes a real-time check message, as is also done when conversion starts.
 */
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Helper.Office;
using Brireria.Base.Utils.Helper.Office.Excel;
using Brireria.Base.Utils.Helper.Office.PPT;
using Brireria.Base.Utils.Helper.Office.Word;
using Config;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.Office;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Brireria.UI.Program.Helper
{
    public static class OfficeToImageGroupHelper
    {
        /// <summary>
        /// Starts an asynchronous conversion and returns at once; completeCallback receives the
        /// result code later, on the UI dispatcher. If the metadata cannot be resolved to
        /// OfficeData, the method returns without ever calling completeCallback.
        /// </summary>
        public static void OfficeToImageGroup(WidgetData widgetData, Action<OfficeHelperResultCode> completeCallback)
        {
            OfficeData? officeData = null;
            // Metadata may already be typed OfficeData or still a raw serialized form; the parsed
            // object is written back, so later calls take the first branch.
            if (widgetData.Metadata is OfficeData meta)
            {
                officeData = meta;
            }
            else
            {
                officeData = iJsonConvert.DeserializeObject<OfficeData>(widgetData.Metadata!.ToString()!);
                if (officeData != null)
                {
                    widgetData.Metadata = officeData;
                }
            }

            if (officeData == null)
            {
                return;
            }

            // The flag is set and announced before conversion starts so listeners see the
            // in-progress state; the callback clears it on both success and failure.
            officeData.IsOfficeAnalysisInProgress = true;
            RequestProgramRealTimeCheck();

            // Shared by all three converters. Each branch uses Dispatcher.Invoke because the
            // result can arrive off the UI thread, while OfficeData changes and completeCallback
            // must run on the UI thread. The header path is copied only for Excel, the only
            // converter that extracts one.
            Action<OfficeConvertImageGroupResult> convertCallback = (result) =>
            {
                if(result.Code == OfficeHelperResultCode.Success) 
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (officeData.OfficeType == OfficeDataType.Excel)
                        {
                            officeData.HeadImagePath = result.Header;
                        }

                        officeData.ImagePaths = result.ImagePaths;
                        officeData.IsOfficeAnalysisInProgress = false;
                        completeCallback(OfficeHelperResultCode.Success);
                        RequestProgramRealTimeCheck();
                    });
                }
                else
                {
                    // On failure, ImagePaths and HeadImagePath keep their previous values; only
                    // the flag is cleared and the code is passed on.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        officeData.IsOfficeAnalysisInProgress = false;
                        completeCallback(result.Code);
                        RequestProgramRealTimeCheck();
                    });
                }
            };

            switch (officeData.OfficeType)
            {
                case OfficeDataType.Word:
                    {
                        // Layout sizes are truncated to int and become part of the cache folder
                        // name, so a widget with a new size converts into a new folder.
                        WordToImageGroup(widgetData, (int)widgetData.Layout.widthNum, (int)widgetData.Layout.heightNum, officeData.IsAuto, officeData.HasMargin,
                            convertCallback);
                        break;
                    }
                case OfficeDataType.Excel:
                    {
                        // Scroll mode is derived from the switching type; FixedRows above zero
                        // makes the Excel path split out a header image.
                        ExcelToImageGroup(widgetData, (int)widgetData.Layout.widthNum, (int)widgetData.Layout.heightNum,
                            officeData.Type == SwitchingType.SCROLL, officeData.FixedRows, convertCallback);
                        break;
                    }
                case OfficeDataType.Ppt:
                    {
                        PptToImageGroup(widgetData, convertCallback);
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the conversion parameters, runs ExcelToImageGroupSync through TaskAsyncHelper and
        /// forwards its result to convertCallback, which may be null.
        /// </summary>
        private static void ExcelToImageGroup(WidgetData widgetData, int width, int height, bool isScroll, int fixedRows, Action<OfficeConvertImageGroupResult>? convertCallback)
        {
            ExcelConversionParameters param = new ExcelConversionParameters(width, height, isScroll, fixedRows);
            TaskAsyncHelper.RunWithParam(param =>
            {
                return param != null ? ExcelToImageGroupSync(widgetData, param) : new OfficeConvertImageGroupResult(OfficeHelperResultCode.Faild, new List<string>(), "");
            }, param, result =>
            {
                convertCallback?.Invoke(result);
            }, false);
        }

        private static OfficeConvertImageGroupResult ExcelToImageGroupSync(WidgetData widgetData, ExcelConversionParameters conversionParameters)
        {
            // The cache key joins file name, size, scroll flag, fixed rows and screen DPI, so a
            // change to any of these forces a fresh conversion. For example, report.xlsx at
            // 800x600, scrolling, with one fixed row and a DPI of 96 gives the folder
            // report.xlsx-800-600-True-1-96.
            string outPadding = $"{Path.GetFileName(widgetData.DataSource)}-{conversionParameters.Width}-{conversionParameters.Height}-{conversionParameters.IsScroll}-{conversionParameters.FixedRows}-{ScreenDpiHelper.GetDpi()}";
            NLogHelper.LogDebug($"conversionParameters  Width:{conversionParameters.Width} Height:{conversionParameters.Height}");
            NLogHelper.LogDebug($"cacheFolder:{outPadding}");
            string cacheFolder = Path.Combine(CommonFolderHelper.OfficeImagesFolder, outPadding);
            try
            {
                IOfficeHelper officeHelper = new ExcelHelperByOfficeInterop();
                List<string> outputImages;
                OfficeHelperResultCode code = OfficeHelperResultCode.Success;

                // Cached images are used when the folder yields at least one qualifying image;
                // otherwise Office Interop is asked to render with that folder as its output.
                if (!GetCacheOfficeResult(cacheFolder, out outputImages))
                {
                    code = officeHelper.GetImages(widgetData.OriginalDataSource!, cacheFolder, out outputImages, conversionParameters);
                }

                string head = "";
                // The header image is taken out of the list so that ImagePaths holds only body
                // images. Because the cache sort places numbered pages before Head.png, FindIndex
                // scans past them to reach it. If no Head png exists, head stays empty.
                if (conversionParameters.FixedRows > 0)
                {
                    // 查找以 "Head" 开头的 png 图片（大小写不敏感）
                    int headIndex = outputImages.FindIndex(x =>
                    {
                        string fileName = Path.GetFileName(x);
                        return fileName.StartsWith("Head", StringComparison.OrdinalIgnoreCase) && fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
                    });
                    if (headIndex >= 0)
                    {
                        head = outputImages[headIndex]; // 保存第一个匹配的图片路径
                        outputImages.RemoveAt(headIndex);
                    }
                }
                // The code from GetImages is returned as is, together with whatever list it
                // produced, even when it is not Success.
                return new OfficeConvertImageGroupResult(code, outputImages, head);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ExcelToImageGroup error", ex);
                return new OfficeConvertImageGroupResult(OfficeHelperResultCode.OtherError, new List<string>(), "");
            }
        }

        /// <summary>
        /// Same shape as ExcelToImageGroup, with Word layout parameters instead of scroll and
        /// fixed-row settings.
        /// </summary>
        private static void WordToImageGroup(WidgetData widgetData, int width, int height, bool isAutomaticTypesetting, bool isHasMargin, Action<OfficeConvertImageGroupResult>? convertCallback)
        {
            WordConversionParameters param = new WordConversionParameters(width, height, isAutomaticTypesetting, isHasMargin);
            TaskAsyncHelper.RunWithParam(param =>
            {
                return param != null ? WordToImageGroupSync(widgetData, param) : new OfficeConvertImageGroupResult(OfficeHelperResultCode.Faild, new List<string>(), "");
            }, param, result =>
            {
                convertCallback?.Invoke(result);
            }, false);
        }

        /// <summary>
        /// Tries WPS first and returns only on Success; an exception or any other code falls
        /// through to Office Interop, which checks the same cache folder again before rendering.
        /// </summary>
        private static OfficeConvertImageGroupResult WordToImageGroupSync(WidgetData widgetData, WordConversionParameters conversionParameters)
        {
            try
            {
                IOfficeHelper officeHelper = new WordHelperByWps();
                // Word's key has no DPI: report.docx at 800x600 with automatic typesetting and no
                // margin gives report.docx-800-600-True-False.
                string outPadding = $"{Path.GetFileName(widgetData.DataSource)}-{conversionParameters.Width}-{conversionParameters.Height}-{conversionParameters.IsAutomaticTypesetting}-{conversionParameters.IsHasMargin}";
                string cacheFolder = Path.Combine(CommonFolderHelper.OfficeImagesFolder, outPadding);
                List<string> outputImages;
                OfficeHelperResultCode code = OfficeHelperResultCode.Success;
                
                if (!GetCacheOfficeResult(cacheFolder, out outputImages))
                {
                    code = officeHelper.GetImages(widgetData.OriginalDataSource!, cacheFolder, out outputImages, conversionParameters);
                }

                if (code == OfficeHelperResultCode.Success)
                {
                    return new OfficeConvertImageGroupResult(code, outputImages, "");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("Wps WordToImageGroup error", ex);
            }

            try
            {
                IOfficeHelper officeHelper = new WordHelperByOfficeInterop();
                string outPadding = $"{Path.GetFileName(widgetData.DataSource)}-{conversionParameters.Width}-{conversionParameters.Height}-{conversionParameters.IsAutomaticTypesetting}-{conversionParameters.IsHasMargin}";
                string cacheFolder = Path.Combine(CommonFolderHelper.OfficeImagesFolder, outPadding);
                List<string> outputImages;
                OfficeHelperResultCode code = OfficeHelperResultCode.Success;

                if (!GetCacheOfficeResult(cacheFolder, out outputImages))
                {
                    code = officeHelper.GetImages(widgetData.OriginalDataSource!, cacheFolder, out outputImages, conversionParameters);
                }

                // The Interop result code is returned whatever it is, because no further fallback
                // follows.
                return new OfficeConvertImageGroupResult(code, outputImages, "");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("WordToImageGroup error", ex);
                return new OfficeConvertImageGroupResult(OfficeHelperResultCode.OtherError, new List<string>(), "");
            }
        }

        /// <summary>
        /// PowerPoint takes no size parameters, so the parameterless Run is used.
        /// </summary>
        private static void PptToImageGroup(WidgetData widgetData, Action<OfficeConvertImageGroupResult>? convertCallback)
        {
            TaskAsyncHelper.Run(() =>
            {
                return PptToImageGroupSync(widgetData);
            }, result =>
            {
                convertCallback?.Invoke(result);
            }, false);
        }

        /// <summary>
        /// Follows the same WPS-then-Interop order as Word, but with default parameters and a cache
        /// key of the bare file name, so slides are cached once regardless of widget size.
        /// </summary>
        private static OfficeConvertImageGroupResult PptToImageGroupSync(WidgetData widgetData)
        {
            try
            {
                IOfficeHelper officeHelper = new PptHelperByWps();
                // The null-coalescing keeps the key a string when GetFileName yields null.
                string outPadding = Path.GetFileName(widgetData.DataSource!) ?? "";
                string cacheFolder = Path.Combine(CommonFolderHelper.OfficeImagesFolder, outPadding);
                List<string> outputImages;
                OfficeHelperResultCode code = OfficeHelperResultCode.Success;
                
                if (!GetCacheOfficeResult(cacheFolder, out outputImages))
                {
                    code = officeHelper.GetImages(widgetData.OriginalDataSource!, cacheFolder, out outputImages, new PptConversionParameters());
                }

                if (code == OfficeHelperResultCode.Success)
                {
                    return new OfficeConvertImageGroupResult(code, outputImages, "");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("Wps PptToImageGroup error", ex);
            }

            try
            {
                IOfficeHelper officeHelperByOfficeInterop = new PptHelperByOfficeInterop();
                string outPadding = Path.GetFileName(widgetData.DataSource!) ?? "";
                string cacheFolder = Path.Combine(CommonFolderHelper.OfficeImagesFolder, outPadding);
                // The Interop fallback calls GetImages directly, without the cache lookup used in
                // the WPS attempt; that call assigns the out list.
                List<string> outputImages = null!;
                return new OfficeConvertImageGroupResult(officeHelperByOfficeInterop.GetImages(widgetData.OriginalDataSource!, cacheFolder, out outputImages, new PptConversionParameters()), outputImages, "");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("Office PptToImageGroup error", ex);
                return new OfficeConvertImageGroupResult(OfficeHelperResultCode.OtherError, new List<string>(), "");
            }
        }

        /// <summary>
        /// Returns true only when outPath exists and yields at least one png or jpg whose name does
        /// not contain temp.; outputImages is always a fresh list and is empty whenever the result
        /// is false.
        /// </summary>
        private static bool GetCacheOfficeResult(string outPath, out List<string> outputImages)
        {
            outputImages = new List<string>();
            if (!Directory.Exists(outPath) || Directory.GetFiles(outPath).Length == 0)
            {
                return false;
            }

            string[] rawImages = Directory.GetFiles(outPath);
            // Names that parse as integers sort by value and come before all others, which follow
            // in ordinal order. For 10.png, 2.png and Head.png the order is 2, 10, Head, where
            // plain string order would put 10 before 2.
            Array.Sort(rawImages, (x, y) =>
            {
                string xNameWithoutExt = Path.GetFileNameWithoutExtension(x);
                string yNameWithoutExt = Path.GetFileNameWithoutExtension(y);

                bool xIsInt = int.TryParse(xNameWithoutExt, out int xNum);
                bool yIsInt = int.TryParse(yNameWithoutExt, out int yNum);

                if (xIsInt && yIsInt) return xNum.CompareTo(yNum);
                if (xIsInt) return -1;
                if (yIsInt) return 1;
                return string.Compare(xNameWithoutExt, yNameWithoutExt, StringComparison.Ordinal);
            });

            for (int i = 0; i < rawImages.Length; i++)
            {
                string path = rawImages[i];
                string files = Path.GetFileName(path);
                // Files with temp. anywhere in the name are skipped, matched case-insensitively,
                // as are files that are neither png nor jpg.
                if (!files.Contains("temp.", StringComparison.OrdinalIgnoreCase))
                {
                    if (files.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || files.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        outputImages.Add(path);
                    }
                }
            }

            return outputImages.Count > 0;
        }

        /// <summary>
        /// Publishes ProgramRealTimeCheckMessage at DataBind priority on the UI thread, invoking
        /// synchronously when called from another thread; with no running Application it does
        /// nothing.
        /// </summary>
        private static void RequestProgramRealTimeCheck()
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.Dispatcher.CheckAccess())
            {
                MessageCenter.Instance.Publish(null, new MessageEventArgs("ProgramRealTimeCheckMessage"), DispatcherPriority.DataBind);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageCenter.Instance.Publish(null, new MessageEventArgs("ProgramRealTimeCheckMessage"), DispatcherPriority.DataBind);
                });
            }
        }
    }
}
