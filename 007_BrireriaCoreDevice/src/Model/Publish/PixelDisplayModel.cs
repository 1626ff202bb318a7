/*
 * Holds bindable width, height and display text for the publish resolution; each setter stores its
 * value through ViewModelBase.SetProperty, passing its backing field by ref.
 */
using Brireria.Base.Uitls.Models;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 发布分辨率设置
/// </summary>
public class PixelDisplayModel : ViewModelBase
{
    private double _width;

    /// <summary>
    /// 应用设置的分辨率
    /// </summary>
    public double Width
    {
        get => _width;
        set => SetProperty(ref _width, value);
    }

    private double _height;

    public double Height
    {
        get { return _height; }
        set { base.SetProperty<double>( ref _height, value, true, "Height"); }
    }

    private string _display;

    /// <summary>
    /// 显示
    /// </summary>
    public string Display
    {
        get => _display;
        set => SetProperty(ref _display, value);
    }
}
