/*
 * Contract for sending a program to a device and for cancelling that send.
 */
using Brireria.Core.Device.Model.Data;
using brireria.Core.Device.Model.Publish;
using System.Collections.Generic;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;

namespace Brireria.Core.Device.Models.Publish
{
    /// <summary>
    /// Implementations take a PublishListener for callbacks and can be told to stop through Cancel,
    /// which returns a bool.
    /// </summary>
    internal interface IPublisher
    {
        bool Cancel();

        /// <summary>
        /// The optional trailing arguments default to no page thumbnails, an empty ip, token and
        /// modelId, and port 0.
        /// </summary>
        void Publish(string sn, PreloadInformation preloadInfo, List<SolutionItemInfo> solutionFileList, List<FileInfo> medialist, FileInfo thumbnail, PublishListener listener, InterruptData insetData, List<FileInfo> pageThumbnailList = null, string ip = "", int port = 0, string token = "" ,string modelId="");
    }

}
