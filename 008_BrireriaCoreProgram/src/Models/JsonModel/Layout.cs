/*
 * Holds a window's position and size as strings that may be pixels or percentages, and keeps each
 * value inside a screen of known size. The public x, y, width and height setters parse their
 * input, update the opposite limit through RaiseMax, clamp against the screen, store the string
 * and pass the pixel value to CallBack. The height setter also notifies HeightChangedCallBack.
 * screenWidth and screenHeight must be set, directly or by SetxyzwhPercent or
 * ConvertPercentToPixel, before the clamps apply. Setxyzwh stores values with only a fit check and
 * no callbacks, and RefreshMax recomputes all four limits from the current values.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using System;
using System.Globalization;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Program.Models.JsonModel
{
    [Serializable]
    public class Layout : ViewModelBase
    {
        /// <summary>
        /// CallBack receives a key and the integer pixel value each time a setter stores a changed
        /// string. The keys are "x" and "y" for position and upper-case "W" and "H" for size.
        /// </summary>
        [JsonIgnore]
        public Action<string, int> CallBack
        {
            get;
            set;
        }

        //高度修改回调，用于直接告诉窗口和屏幕尺寸，避免绑定时序问题
        [JsonIgnore]
        public Action<string, int> HeightChangedCallBack
        {
            get;
            set;
        }

        private bool _isCrossLine = false;
        /// <summary>
        /// 辅助线
        /// </summary>
        [JsonIgnore]
        public bool IsCrossLine
        {
            get => _isCrossLine; 
            set
            {
                SetProperty(ref this._isCrossLine, value);
            }
        }


        /// <summary>
        /// Smallest width or height in pixels. The width and height setters ignore a smaller
        /// numeric value, and ConvertPercentToPixel raises smaller results to it.
        /// </summary>
        private const double MinValue = 16;


        /// <summary>
        /// The four limits stay null until RaiseMax or RefreshMax sets them. WMax and HMax bound
        /// the size from the current x and y, while XMax and YMax bound the position from the
        /// current width and height.
        /// </summary>
        private int? xMax;
        private int? yMax;
        private int? wMax;
        private int? hMax;

        [JsonIgnore]
        public int? XMax
        {
            get { return xMax; }
            set { this.SetProperty(ref xMax, value); }
        }


        [JsonIgnore]
        public int? YMax
        {
            get { return yMax; }
            set { this.SetProperty(ref yMax, value); }
        }

        [JsonIgnore]
        public int? WMax
        {
            get { return wMax; }
            set { this.SetProperty(ref wMax, value); }
        }

        [JsonIgnore]
        public int? HMax
        {
            get { return hMax; }
            set { this.SetProperty(ref hMax, value); }
        }

        /// <summary>
        /// x, y, width and height carry no JsonProperty attribute, so these lowercase names are the
        /// JSON keys, and deserialization runs the same setter logic below.
        /// </summary>
        private string _x;
        /// <summary>
        /// x
        /// </summary>
        public string x
        {
            set
            {
                double currentValue = 0;
                // A plain number first updates WMax. RaiseMax takes it by reference and turns a
                // negative into 0, so "-5" is stored as "0". Text that is not a number, such as
                // "12.5%", goes to ConverPercen and yields the percentage number 12.5, not pixels.
                if (double.TryParse(value, out currentValue))
                {
                    RaiseMax("x", ref currentValue);
                }
                else if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(value))//value为null或空时，默认赋值初值0
                {
                    currentValue = 0;
                }
                else
                {
                    currentValue = this.ConverPercen(value);
                }

                //优化
                var p = (int)Math.Ceiling(currentValue);

                //设置超范围的值间接调整为合适的值
                if (this.screenWidth > 0 && this.screenWidth < ushort.MaxValue)
                {
                    //WidthNum不为空无效值时
                    if (!Double.IsNaN(this.widthNum) && this.widthNum > 0)
                    {
                        //位置合理
                        p = (int)Math.Min(p, Math.Max(0, this.screenWidth - this.widthNum));
                    }
                }
                //解决集成编辑器小窗口的问题
                string setStr = value != null && value.Contains("%") ? value.Trim() : p.ToString();
                // By here, p is the value rounded up. If the screen width lies between 1 and 65534
                // and width is a positive number, p is also limited to screenWidth minus width.
                // For example, screen 1920, width "400" and value "1700" store "1520", while WMax
                // was already set to 220 from the unclamped value. A percentage is stored as the
                // trimmed input while p still goes to CallBack, and an unchanged string triggers
                // no callback.
                if (SetProperty(ref this._x, setStr))
                {
                    this.CallBack?.Invoke("x", p);
                }
            }
            get => _x?.Trim();
        }

        private string _y;
        /// <summary>
        /// y
        /// </summary>
        public string y
        {
            set
            {
                double currentValue = 0;
                if (double.TryParse(value, out currentValue))
                {
                    RaiseMax("y", ref currentValue);
                }
                else if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(value))//value为null或空时，默认赋值初值0
                {
                    currentValue = 0;
                }
                else
                {
                    currentValue = this.ConverPercen(value);
                }

                //优化
                var p = (int)Math.Ceiling(currentValue);

                //设置超范围的值间接调整为合适的值
                if (this.screenHeight > 0 && this.screenHeight < ushort.MaxValue)
                {
                    //heightNum不为空无效值时
                    if (!Double.IsNaN(this.heightNum) && this.heightNum > 0)
                    {
                        //位置合理
                        p = (int)Math.Min(p, Math.Max(0, this.screenHeight - this.heightNum));
                    }
                }
                //解决集成编辑器小窗口的问题
                string setStr = value != null && value.Contains("%") ? value.Trim() : p.ToString();
                // Mirrors x against the screen height and heightNum. For example, screen 1080,
                // height "200" and value "1000" store "880" and pass 880 to CallBack, after HMax
                // was set to 80.
                if (SetProperty(ref this._y, setStr))
                {
                    this.CallBack?.Invoke("y", p);
                }
            }
            get => _y?.Trim();
        }

        private string _width;
        /// <summary>
        /// w
        /// </summary>
        public string width
        {
            set
            {
                double currentValue = 0;
                if (double.TryParse(value, out currentValue))
                {
                    // Values under 16, including 0 and negatives, return here with no change and
                    // no callback. A null or blank input instead falls through and stores "0".
                    if (currentValue < MinValue)
                    {
                        return;
                    }
                    RaiseMax("w", ref currentValue);
                }
                else if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(value))//value为null或空时，默认赋值初值0
                {
                    currentValue = 0;
                }
                else
                {
                    currentValue = this.ConverPercen(value);
                }

                var p = (int)Math.Ceiling(currentValue);

                //设置超范围的值间接调整为合适的值
                if (this.screenWidth > 0 && this.screenWidth < ushort.MaxValue)
                {
                    //xNum不为空无效值时
                    if (!Double.IsNaN(this.xNum))
                    {
                        //位置合理
                        p = (int)Math.Min(p, Math.Max(0, this.screenWidth - this.xNum));
                    }
                }
                //解决集成编辑器小窗口的问题
                string setStr = value != null && value.Contains("%") ? value.Trim() : p.ToString();
                // The width limit only needs x to be a number, not a positive one. For example,
                // screen 1920, x "1600" and width "500" set XMax to 1420 and store "320". If x is
                // a percentage, xNum is its bare percentage number, and the limit uses that number
                // as pixels.
                if (SetProperty(ref this._width, setStr))
                {
                    this.CallBack?.Invoke("W", p);
                }
            }
            get => _width?.Trim();
        }

        private string _height;
        /// <summary>
        /// h
        /// </summary>
        public string height
        {
            set
            {
                double currentValue = 0;
                if (double.TryParse(value, out currentValue))
                {
                    if (currentValue < MinValue)
                    {
                        return;
                    }
                    RaiseMax("h", ref currentValue);
                }
                else if (string.IsNullOrWhiteSpace(value) || string.IsNullOrEmpty(value))//value为null或空时，默认赋值初值0
                {
                    currentValue = 0;
                }
                else
                {
                    currentValue = this.ConverPercen(value);
                }

                var p = (int)Math.Ceiling(currentValue);

                //设置超范围的值间接调整为合适的值
                if (this.screenHeight > 0 && this.screenHeight < ushort.MaxValue)
                {
                    //yNum不为空无效值时
                    if (!Double.IsNaN(this.yNum))
                    {
                        //位置合理
                        p = (int)Math.Min(p, Math.Max(0, this.screenHeight - this.yNum));
                    }
                }
                //解决集成编辑器小窗口的问题
                string setStr = value != null && value.Contains("%") ? value.Trim() : p.ToString();
                if (SetProperty(ref this._height, setStr))
                {
                    // A changed height reaches both callbacks with the same "H" key and pixel
                    // value.
                    this.CallBack?.Invoke("H", p);
                    this.HeightChangedCallBack?.Invoke("H", p);
                }
            }
            get => _height?.Trim();
        }

        /// <summary>
        /// The four Num properties reparse the stored strings through ConverPercen. They give NaN
        /// when a value is unset, 0 when it cannot be parsed, and the bare percentage number for
        /// percentages.
        /// </summary>
        [JsonIgnore]
        public double xNum
        {
            get
            {
                return ConverPercen(this.x);
            }
        }
        [JsonIgnore]
        public double yNum
        {
            get
            {
                return ConverPercen(this.y);
            }
        }
        [JsonIgnore]
        public double widthNum
        {
            get
            {
                return ConverPercen(this.width);
            }
        }
        [JsonIgnore]
        public double heightNum
        {
            get
            {
                return ConverPercen(this.height);
            }
        }

        /// <summary>
        /// 去掉百分号后转为数值，null时返回NaN，无法解析时返回0
        /// </summary>
        /// <param name="percenString"></param>
        /// <returns></returns>
        private double ConverPercen(string percenString)
        {
            if (percenString == null)
            {
                return double.NaN;
            }

            if (percenString.Contains("%"))
            {
                percenString = percenString.Replace("%", string.Empty);
            }

            double result;
            // Each "." is swapped for the current culture's decimal separator before parsing in
            // that culture, so "25.5%" gives 25.5 whether the culture uses a dot or a comma.
            if (double.TryParse(percenString.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// 透传xyzwh不检查位置。
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public void Setxyzwh(string x, string y, string w, string h)
        {
            // Values are normalized to a dot decimal separator and then stored as given, bypassing
            // the setters' clamps, limit updates and callbacks. A null argument leaves that value
            // unchanged.
            x = x?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            y = y?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            w = w?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            h = h?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");

            if (x != null)
            {
                SetProperty(ref this._x, x);
            }

            if (y != null)
            {
                SetProperty(ref this._y, y);
            }

            if (w != null)
            {
                if (w.Contains("%"))
                {
                    SetProperty(ref this._width, w);
                }
                else
                {
                    if ((System.Convert.ToDouble(w) + System.Convert.ToDouble(x)) > this.screenWidth)
                    {
                        SetProperty(ref this._width, (this.screenWidth - CustomConvert.ToDouble(x)).ToString(NumberFormatInfo.InvariantInfo));
                    }
                    else
                    {
                        SetProperty(ref this._width, w);

                    }
                }
            }

            if (h != null)
            {
                if (h.Contains("%"))
                {
                    SetProperty(ref this._height, h);
                }
                else
                {
                    // Height gets the same fit check against screenHeight and this call's y.
                    if ((System.Convert.ToDouble(h) + System.Convert.ToDouble(y)) > this.screenHeight)
                    {
                        SetProperty(ref this._height, (this.screenHeight - CustomConvert.ToDouble(y)).ToString(NumberFormatInfo.InvariantInfo));
                    }
                    else
                    {
                        SetProperty(ref this._height, h);
                    }
                }
            }
        }

        /// <summary>
        /// 设置百分比 
        /// </summary>
        /// <param name="width">原分辨率宽度</param>
        /// <param name="height">原分辨率高度</param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public void SetxyzwhPercent(int width, int height, string x, string y, string w, string h)
        {
            //屏幕渲染设置初始宽高
            screenWidth = width;
            // The screen size is stored first so the setters called below can clamp against it. No
            // argument may be null, because Replace is called on each one.
            screenHeight = height;

            x = x.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            y = y.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            w = w.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            h = h.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");

            x = x.Replace("%", "");
            y = y.Replace("%", "");
            w = w.Replace("%", "");
            h = h.Replace("%", "");

            // Each percentage is scaled by its screen dimension and truncated. For example, x
            // "25%" on width 1920 gives 480, and "33.3%" gives 639 from 639.36.
            var xp = (int)((double.Parse(x, CultureInfo.InvariantCulture) * width) / 100);
            var yp = (int)((double.Parse(y, CultureInfo.InvariantCulture) * height) / 100);
            var wp = (int)((double.Parse(w, CultureInfo.InvariantCulture) * width) / 100);
            var hp = (int)((double.Parse(h, CultureInfo.InvariantCulture) * height) / 100);

            // These assignments go through the public setters. x and y are clamped against the
            // width and height held before this call, then width and height against the new x and
            // y, and CallBack fires for each stored change.
            this.x = xp.ToString();
            this.y = yp.ToString();
            this.width = wp.ToString();
            this.height = hp.ToString();
        }
        /// <summary>
        /// Screen size in pixels. While either value is 0, or 65535 or more, the setters skip their
        /// screen clamps.
        /// </summary>
        [JsonIgnore]
        public double screenWidth { set; get; }
        [JsonIgnore]
        public double screenHeight { set; get; }

        /// <summary>
        /// 将窗口的百分比布局信息里的"%" 转为float，成为真正的像素值的表达【x，y，width，height】。
        /// 前提：传入非正宽/高时，不转换电视墙的百分比布局信息中的"%"
        /// 约束：
        /// 1.跳过排序
        /// 2.KeyForm P地址形成的屏统一传1960/1080，虽然设置有布局元素时可能不准确，但是这样传入非0，可跳过转换。因为没有它使用电视墙模型的场景。
        /// </summary>
        /// <param name="screenW">目的宽度</param>
        /// <param name="screenH"></param>
        public void ConvertPercentToPixel(double screenW, double screenH)
        {
            //传入非正宽/高时，不转换
            //跳过排序
            //KeyForm P地址形成的屏统一传1960/1080，虽然设置有布局元素时可能不准确，但是这样传入非0，可跳过转换。
            if (screenW <= 0 || screenH <= 0)
            {
                return;
            }

            this.screenWidth = screenW;
            this.screenHeight = screenH;

            // Only fields containing "%" are converted, each through its public setter, so the
            // usual limits and callbacks apply. x and y are rounded and floored at 0, so "12.5%"
            // of 1920 gives 240.
            if (!string.IsNullOrEmpty(x) && x.Contains("%"))
            {
                double currentValue = ConverPercen(x);
                int p = Math.Max(0, (int) Math.Round((currentValue * screenW / 100)));
                x = p.ToString();
            }

            if (!string.IsNullOrEmpty(y) && y.Contains("%"))
            {
                double currentValue = ConverPercen(y);
                int p = Math.Max(0, (int) Math.Round((currentValue * screenH / 100)));
                y = p.ToString();
            }

            // Width and height are rounded and raised to at least 16, so "0.5%" of 1920 is 9.6,
            // rounds to 10, and is stored as 16. Because x is converted first, its clamp still
            // reads width as a percentage number.
            if (!string.IsNullOrEmpty(width) && width.Contains("%"))
            {
                double currentValue = ConverPercen(width);
                int p = (int) Math.Round((currentValue * screenW / 100));
                if (p < MinValue)
                {
                    p = (int) MinValue;
                }

                width = p.ToString();
            }

            if (!string.IsNullOrEmpty(height) && height.Contains("%"))
            {
                double currentValue = ConverPercen(height);
                int p = (int) Math.Round((currentValue * screenH / 100));
                if (p < MinValue)
                {
                    p = (int) MinValue;
                }

                height = p.ToString();
            }
        }

        /// <summary>
        /// 重新计算MAX值
        /// </summary>
        public void RefreshMax()
        {
            // Needs a known screen size. Unset or negative values count as 0, and results are
            // truncated. For example, screen 1920×1080 with x 100, y 50, width 400 and height 300
            // gives WMax 1820, HMax 1030, XMax 1520 and YMax 780.
            if (this.screenWidth <= 0 || this.screenHeight <= 0)
            {
                return;
            }

            double tempX = this.xNum;
            double tempY = this.yNum;
            double tempW = this.widthNum;
            double tempH = this.heightNum;

            if (Double.IsNaN(tempX))
            {

                tempX = 0;

            }

            if (Double.IsNaN(tempY))
            {


                tempY = 0;

            }

            if (Double.IsNaN(tempW))
            {

                tempW = 0;

            }

            if (Double.IsNaN(tempH))
            {


                tempH = 0;

            }

            if (tempX < 0)
            {
                tempX = 0;
            }

            if (tempY < 0)
            {
                tempY = 0;
            }

            if (tempW < 0)
            {
                tempW = 0;
            }

            if (tempH < 0)
            {
                tempH = 0;
            }

            this.WMax = (int)(this.screenWidth - tempX);
            this.HMax = (int)(this.screenHeight - tempY);

            this.XMax = (int)(this.screenWidth - tempW);
            this.YMax = (int)(this.screenHeight - tempH);


        }

        /// <summary>
        /// 根据x,y,w,h转换相应的max
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        private void RaiseMax(string type, ref double value)
        {
            // Each limit is the screen size minus the value, which Convert.ToInt32 rounds to the
            // nearest integer with ties to even. Before a screen size is set, the screen term is
            // 0, so the limit is the negated value.
            if (value < 0)
            {
                value = 0;
            }

            int p = 0;
            // The keys here are lower-case "w" and "h", unlike the CallBack keys, and only the "h"
            // case returns early on NaN.
            switch (type)
            {
                case "x":
                    p = System.Convert.ToInt32(this.screenWidth - value);
                    WMax = p;
                    break;
                case "y":
                    p = System.Convert.ToInt32(this.screenHeight - value);
                    HMax = p;
                    break;
                case "w":
                    p = System.Convert.ToInt32(this.screenWidth - value);
                    XMax = p;
                    break;
                case "h":
                    if (double.IsNaN(value))
                    {
                        return;
                    }
                    p = System.Convert.ToInt32(this.screenHeight - value);
                    YMax = p;
                    break;
            }
        }

    }
}
