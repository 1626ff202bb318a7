/*
 * Collects the playback capability flags a device reports, with one Newtonsoft-mapped member per
 * JSON key. Most members only wrap private fields, but the getters of ColorfulTextStroke,
 * IsSupportPageDuration, ProgramCompress and ProgramCompressPartialUpdate also require
 * CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate, so they can report false while the stored
 * value is true. Setters store the raw value, so the gate applies only at read time, including
 * when the object is serialized back out. Because the class is a DataContract, only members
 * carrying JsonProperty take part in JSON.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Config;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class PlayManager
    {
        private bool _mediaHdmi = false;
        /// <summary>
        /// Defaults to true, unlike most flags here, so a payload that omits "EnvironmentalMedia"
        /// leaves it on.
        /// </summary>
        private bool _environmentalMedia = true;
        private bool _isSupport = false;
        /// <summary>
        /// Also defaults to true, and its JSON key "supportPause" starts lowercase, unlike its
        /// neighbours.
        /// </summary>
        private bool _supportPause = true;
        private bool _programListManager = false;
        private bool _playing = false;
        private bool _checkPlayer = false;
        private bool _paragrapSetting = false;
        private bool _videoSplit = false;
        private bool _superWideScreen = false;
        private bool _backupsAndPresetProgram = false;
        private bool _PresetPicture = false;
        private bool _simpleUDiskProgram = false;
        private bool _customizeImage = false;
        private bool _playerVersion = false;
        /// <summary>
        /// A public field, not a property; the attribute still makes Newtonsoft read and write it
        /// as "SingleLinePageSwitch".
        /// </summary>
        [JsonProperty("SingleLinePageSwitch")]
        public bool SingleLinePageSwitch = false;
        private bool _programImport = false;
        /// <summary>
        /// The stored default is true, but ColorfulTextStroke still reads false while the global
        /// gate is off.
        /// </summary>
        private bool _colorfulTextStroke = true;
        private bool _getProgramCount = false;
        private bool _isSupportPageDuration = false;
        private bool _programCompress = false;
        private bool _programCompressPartialUpdate = false;
        /// <summary>
        /// Starts as a fresh instance, so RenderMode is non-null unless a caller or the payload
        /// sets it to null.
        /// </summary>
        private RenderModeInfo _renderMode = new RenderModeInfo();

        [JsonProperty("EnvironmentalMedia")]
        public bool EnvironmentalMedia
        {
            get
            {
                return _environmentalMedia;
            }

            set
            {
                _environmentalMedia = value;
            }
        }

        [JsonProperty("MediaHdmi")]
        public bool MediaHdmi
        {
            get
            {
                return _mediaHdmi;
            }

            set
            {
                _mediaHdmi = value;
            }
        }

        [JsonProperty("IsSupport")]
        public bool IsSupport
        {
            get
            {
                return _isSupport;
            }

            set
            {
                _isSupport = value;
            }
        }

        [JsonProperty("supportPause")]
        public bool SupportPause
        {
            get
            {
                return _supportPause;
            }

            set
            {
                _supportPause = value;
            }
        }

        [JsonProperty("ProgramListManager")]
        public bool ProgramListManager
        {
            get
            {
                return _programListManager;
            }

            set
            {
                _programListManager = value;
            }
        }

        /// <summary>
        /// A reported capability flag like the rest; nothing in this class updates it from actual
        /// playback.
        /// </summary>
        [JsonProperty("Playing")]
        public bool Playing
        {
            get
            {
                return _playing;
            }

            set
            {
                _playing = value;
            }
        }

        [JsonProperty("CheckPlayer")]
        public bool CheckPlayer
        {
            get
            {
                return _checkPlayer;
            }

            set
            {
                _checkPlayer = value;
            }
        }

        [JsonProperty("ParagrapSetting")]
        public bool ParagrapSetting
        {
            get
            {
                return _paragrapSetting;
            }

            set
            {
                _paragrapSetting = value;
            }
        }

        [JsonProperty("VideoSplit")]
        public bool VideoSplit
        {
            get
            {
                return _videoSplit;
            }

            set
            {
                _videoSplit = value;
            }
        }

        [JsonProperty("SuperWideScreen")]
        public bool SuperWideScreen
        {
            get
            {
                return _superWideScreen;
            }

            set
            {
                _superWideScreen = value;
            }
        }

        [JsonProperty("BackupsAndPresetProgram")]
        public bool BackupsAndPresetProgram
        {
            get
            {
                return _backupsAndPresetProgram;
            }

            set
            {
                _backupsAndPresetProgram = value;
            }
        }

        [JsonProperty("PresetPicture")]
        public bool PresetPicture
        {
            get
            {
                return _PresetPicture;
            }

            set
            {
                _PresetPicture = value;
            }
        }

        [JsonProperty("SimpleUDiskProgram")]
        public bool SimpleUDiskProgram
        {
            get
            {
                return _simpleUDiskProgram;
            }

            set
            {
                _simpleUDiskProgram = value;
            }
        }

        [JsonProperty("CustomizeImage")]
        public bool CustomizeImage
        {
            get
            {
                return _customizeImage;
            }

            set
            {
                _customizeImage = value;
            }
        }

        [JsonProperty("PlayerVersion")]
        public bool PlayerVersion
        {
            get
            {
                return _playerVersion;
            }

            set
            {
                _playerVersion = value;
            }
        }

        /// <summary>
        /// Despite its underscore name, this auto-property is the member bound to
        /// "EnableRenderModeSwitch". The EnableRenderModeSwitch property below has no attribute, so
        /// under DataContract opt-in Newtonsoft skips it, and it only forwards to this one.
        /// </summary>
        [JsonProperty("EnableRenderModeSwitch")]
        public bool _enableRenderModeSwitch { get; set; }

        public bool EnableRenderModeSwitch
        {
            get
            {
                return _enableRenderModeSwitch;
            }
            set
            {
                _enableRenderModeSwitch = value;
            }
        }

        [JsonProperty("ProgramImport")]
        public bool ProgramImport
        {
            get
            {
                return _programImport;
            }

            set
            {
                _programImport = value;
            }
        }

        [JsonProperty("ColorfulTextStroke")]
        public bool ColorfulTextStroke
        {
            get
            {
                // Both must be true: with the stored value true and the gate false this returns
                // false; with the gate true it returns the stored value.
                return _colorfulTextStroke && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            }

            set
            {
                _colorfulTextStroke = value;
            }
        }

        [JsonProperty("GetProgramCount")]
        public bool GetProgramCount
        {
            get
            {
                return _getProgramCount;
            }

            set
            {
                _getProgramCount = value;
            }
        }

        [JsonProperty("RenderMode")]
        public RenderModeInfo RenderMode
        {
            get
            {
                return _renderMode;
            }

            set
            {
                _renderMode = value;
            }
        }

        [JsonProperty("IsSupportPageDuration")]
        public bool IsSupportPageDuration
        {
            // Gated the same way as ColorfulTextStroke, but the stored default is false, so this
            // stays false until the payload sets it and the gate is on.
            get => _isSupportPageDuration && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            set => _isSupportPageDuration = value;
        }

        [JsonProperty("ProgramCompress")]
        public bool ProgramCompress
        {
            // Gated the same way; for example, "ProgramCompress": true in the payload with the
            // gate off reads false here and is written back out as false.
            get => _programCompress && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            set => _programCompress = value;
        }

        [JsonProperty("ProgramCompressPartialUpdate")]
        public bool ProgramCompressPartialUpdate
        {
            // Gated separately from ProgramCompress, so this can read true while ProgramCompress
            // reads false if the payload sets them differently.
            get => _programCompressPartialUpdate && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            set => _programCompressPartialUpdate = value;
        }

        /// <summary>
        /// A plain auto-property with no gate, false unless the payload sets it.
        /// </summary>
        [JsonProperty("AiWaterMark")]
        public bool AiWaterMark { get; set; }
    }
}
