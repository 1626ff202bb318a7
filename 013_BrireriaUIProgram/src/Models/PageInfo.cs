/*
 * List entry for one page of a program, holding its name, position, scene Uuid, thumbnail and
 * background and playback settings. Only Name, SerialNumber and IsSelected raise change
 * notifications; the others are plain properties, so bound views do not refresh when they change.
 */
using System;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 节目中的一页（场景）在页面列表中的显示项；Uuid 为场景 SceneData.Uuid。
    /// </summary>
    public class PageInfo : ViewModelBase
    {
        private string _name;
        private bool _isSelected;
        private int _serialNumber;

        public PageInfo(string name, int index, Guid uuid, string thumbnail)
        {
            _name = name;
            Index = index;
            Uuid = uuid;
            Thumbnail = thumbnail;
            // The serial number starts out equal to the index passed in and afterwards changes
            // only through its own setter, independently of Index.
            _serialNumber = index;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public int Index { get; set; }

        public Guid Uuid { get; set; }

        public string Thumbnail { get; set; }

        /// <summary>页面列表中的序号，从 1 开始</summary>
        public int SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        /// <summary>背景色 A / B（渐变时用 B）</summary>
        public string ColorA { get; set; }

        public string ColorB { get; set; }

        /// <summary>背景图片路径</summary>
        public string MediumPath { get; set; }

        public bool BackgroundTransparent { get; set; }

        public bool IsEarlyWarningMode { get; set; }

        public bool AllowPublicPlayer { get; set; }

        public bool AllowAudioStateChangeOnSwitch { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
