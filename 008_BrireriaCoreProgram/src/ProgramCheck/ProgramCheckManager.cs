using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Base.MessageCenter;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.ProgramCheck.Models;
using Config;

namespace Brireria.Core.Program.ProgramCheck
{
    /// <summary>
    /// Checks a program before it is published.
    /// </summary>
    public class ProgramCheckManager
    {
        private static readonly ProgramCheckManager Instance = new();

        public static ProgramCheckManager GetInstance() => Instance;

        /// <summary>
        /// True when the program has no page that holds a widget, directly or in a window.
        /// </summary>
        public bool IsPlayListEmpty(PlayListData playList)
        {
            return playList?.SceneItems == null || !playList.SceneItems.Any(scene =>
                (scene?.Page?.Widgets?.Any(w => w != null) ?? false) ||
                (scene?.Page?.WidgetContainers?.Any(c => c?.Contents?.Widgets?.Any(w => w != null) ?? false) ?? false));
        }

        /// <summary>
        /// What the editor does when the user chooses to remove the content an error names.
        /// </summary>
        public Action<ErrorContent>? ProgramCheckAction { get; private set; }

        public void SetProgramCheckAction(Action<ErrorContent> action)
        {
            ProgramCheckAction = action;
        }

        /// <summary>
        /// Checks every page of the program and publishes the pages with errors under
        /// PublishCheckMessage (an empty collection when all is well): empty pages, empty windows,
        /// and, for the widgets in windows, media files that exist neither at their source nor in
        /// the media folder, and web, stream and RSS widgets without an address.
        /// </summary>
        public ObservableCollection<PageErrorData> ProgramCheck(PlayListData playList, brireria.Core.Device.Model.Device.DeviceModel? deviceModel)
        {
            var pages = new ObservableCollection<PageErrorData>();
            foreach (var scene in playList?.SceneItems?.Where(s => s?.Page != null) ?? [])
            {
                var page = new PageErrorData { SceneUuid = scene.Uuid };
                var containers = scene.Page.WidgetContainers?.Where(c => c != null).ToList() ?? [];
                var widgets = containers.SelectMany(c => (c.Contents?.Widgets?.Where(w => w != null) ?? []).Select(w => (Container: c.Uuid, Widget: w)))
                    .ToList();

                if (widgets.Count == 0 && !(scene.Page.Widgets?.Any(w => w != null) ?? false))
                {
                    Add(page, PublishErrorType.PageExistEmpty, null);
                }
                foreach (var container in containers.Where(c => !(c.Contents?.Widgets?.Any(w => w != null) ?? false)))
                {
                    Add(page, PublishErrorType.WidgetExistEmpty, new SingleErrorData { WidgetContainerUuid = container.Uuid });
                }
                foreach (var (container, widget) in widgets)
                {
                    var error = GetWidgetError(widget);
                    if (error != null)
                    {
                        Add(page, error.Value, new SingleErrorData { WidgetContainerUuid = container, WidgetUuid = widget.Uuid, FilePath = widget.OriginalDataSource });
                    }
                }
                if (page.Errors.Count > 0)
                {
                    pages.Add(page);
                }
            }
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.PUBLISH_CHECK_MESSAGE, pages));
            return pages;
        }

        private static PublishErrorType? GetWidgetError(WidgetData widget)
        {
            switch (widget.Type)
            {
                case nameof(MediaTypeEnum.PICTURE):
                case nameof(MediaTypeEnum.VIDEO):
                case nameof(MediaTypeEnum.GIF):
                case nameof(MediaTypeEnum.AUDIO):
                    bool exists = File.Exists(widget.OriginalDataSource) ||
                                  (!string.IsNullOrEmpty(widget.DataSource) && File.Exists(Path.Combine(CommonFolderHelper.MediaFolder, widget.DataSource)));
                    return exists ? null : PublishErrorType.MediaNotExist;
                case nameof(MediaTypeEnum.HTML):
                    return string.IsNullOrWhiteSpace(widget.DataSource) ? PublishErrorType.HtmlAddressIsEmpty : null;
                case nameof(MediaTypeEnum.STREAM_MEDIA):
                case nameof(MediaTypeEnum.STREAM_VIDEO):
                    return string.IsNullOrWhiteSpace(widget.DataSource) ? PublishErrorType.StreamMediaAddressIsEmpty : null;
                case nameof(MediaTypeEnum.SIMPLE_RSS):
                    return string.IsNullOrWhiteSpace(widget.DataSource) ? PublishErrorType.RssAddressIsEmpty : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds the error to the page, in the entry of its type.
        /// </summary>
        private static void Add(PageErrorData page, PublishErrorType type, SingleErrorData? data)
        {
            var content = page.Errors.FirstOrDefault(e => e.PublishErrorType == type);
            if (content == null)
            {
                content = new ErrorContent { PublishErrorType = type, PageErrorData = page };
                page.Errors.Add(content);
            }
            if (data != null)
            {
                content.ErrorDataLists.Add(data);
            }
        }
    }
}
