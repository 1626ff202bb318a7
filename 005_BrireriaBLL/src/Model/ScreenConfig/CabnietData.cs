/*
 * Bindable record of one cabinet's placement: port and connection indexes, a rectangle, a position
 * inside its port, and grid and fold coordinates. Most properties raise a change notification
 * through ViewModelBase.RaisePropertyChanged whenever they are set, so bound views refresh.
 * ColIndex, RowIndex, LocationX and LocationY are plain auto-properties that raise nothing. CopyTo
 * pushes every field onto another instance through its setters, so the target fires its own
 * notifications.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.Bll.Model.ScreenConfig
{
    public class CabnietData : ViewModelBase
    {
        /// <summary>
        /// 端口编号
        /// </summary>
        private byte _portIndex = 0xFE;

        /// <summary>
        /// 选择当前数据接口
        /// </summary>
        private bool _isSelectCurrentScan = false;
        /// <summary>
        /// 选择当前数据接口
        /// </summary>
        public bool IsSelectCurrentScan
        {
            get { return _isSelectCurrentScan; }
            set
            {
                _isSelectCurrentScan = value;
                // There is no equality check, so setting the same value still raises
                // PropertyChanged; the string must match the property name exactly, or bindings
                // won't update.
                RaisePropertyChanged("IsSelectCurrentScan");
            }
        }

        /// <summary>
        /// 端口编号
        /// </summary>
        public byte PortIndex
        {
            get
            {
                // Returns 0xFE until a port is assigned, so a fresh instance never reports port 0.
                return _portIndex;
            }
            set
            {
                _portIndex = value;
                RaisePropertyChanged("PortIndex");
            }
        }

        /// <summary>
        /// 连接索引
        /// </summary>
        private short _connectIndex = -1;

        /// <summary>
        /// 连接索引
        /// </summary>
        public short ConnectIndex
        {
            // Returns -1 until assigned, which keeps an unassigned connection distinct from index
            // 0.
            get { return _connectIndex; }
            set
            {
                _connectIndex = value;
                RaisePropertyChanged("ConnectIndex");
            }
        }

        /// <summary>
        /// X
        /// </summary>
        private ushort _x;
        /// <summary>
        /// X
        /// </summary>
        public ushort X
        {
            get { return _x; }
            set
            {
                // X, Y, Width and Height are ushort (0–65535), so callers converting from int must
                // cast, and out-of-range values wrap in an unchecked context.
                _x = value;
                RaisePropertyChanged("X");
            }
        }

        /// <summary>
        /// Y
        /// </summary>
        private ushort _y;
        /// <summary>
        /// Y
        /// </summary>
        public ushort Y
        {
            get { return _y; }
            set
            {
                _y = value;
                RaisePropertyChanged("Y");
            }
        }

        /// <summary>
        /// 宽度
        /// </summary>
        private ushort _width;
        /// <summary>
        /// 宽度
        /// </summary>
        public ushort Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// 高度
        /// </summary>
        private ushort _height;
        /// <summary>
        /// 高度
        /// </summary>
        public ushort Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        /// <summary>
        /// 端口内部坐标X
        /// </summary>
        private int _xInPort;
        /// <summary>
        /// 端口内部坐标X
        /// </summary>
        public int XInPort
        {
            get { return _xInPort; }
            set
            {
                // XInPort and YInPort are int, unlike X and Y, so they accept negative values.
                _xInPort = value;
                RaisePropertyChanged("XInPort");
            }
        }

        /// <summary>
        /// 端口内部坐标Y
        /// </summary>
        private int _yInPort;
        /// <summary>
        /// 端口内部坐标Y
        /// </summary>
        public int YInPort
        {
            get { return _yInPort; }
            set
            {
                _yInPort = value;
                RaisePropertyChanged("YInPort");
            }
        }

        /// <summary>
        /// 角落合并logo坐标
        /// </summary>
        public int ColIndex { get; set; }
        /// <summary>
        /// Unlike the properties above, this and the three others below raise no change
        /// notification, so a bound view won't see updates to them.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// 折叠坐标
        /// </summary>
        public int LocationX { get; set; }
        /// <summary>
        /// Same as LocationX: no notification on set.
        /// </summary>
        public int LocationY { get; set; }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool CopyTo(object obj)
        {
            // For null or non-CabnietData arguments it returns false instead of throwing, so
            // callers must check the result.
            if (obj == null)
            {
                return false;
            }

            if (!(obj is CabnietData))
            {
                return false;
            }
            else
            {
                // All thirteen properties are copied through the target's setters, so the first
                // nine raise notifications there; a property added to the class must be added here
                // too, or copies will silently skip it.
                CabnietData NewData = (CabnietData)obj;
                NewData.IsSelectCurrentScan = this.IsSelectCurrentScan;
                NewData.PortIndex = this.PortIndex;
                NewData.ConnectIndex = this.ConnectIndex;
                NewData.X = this.X;
                NewData.Y = this.Y;
                NewData.Width = this.Width;
                NewData.Height = this.Height;
                NewData.XInPort = this.XInPort;
                NewData.YInPort = this.YInPort;
                NewData.ColIndex = this.ColIndex;
                NewData.RowIndex = this.RowIndex;
                NewData.LocationX = this.LocationX;
                NewData.LocationY = this.LocationY;
                return true;
            }
        }
    }
}
