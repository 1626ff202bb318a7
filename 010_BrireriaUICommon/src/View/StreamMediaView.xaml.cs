/*
 * Shows streamed frames: callers on any thread pass each image to UpdateFrame, which queues the
 * swap on the control's dispatcher without waiting.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.UI.Common.View;
/// <summary>
/// StreamMediaView.xaml 的交互逻辑
/// </summary>
public partial class StreamMediaView : UserControl
{
    public StreamMediaView()
    {
        InitializeComponent();
    }

    public void UpdateFrame(ImageSource frame)
    {
        // 在 UI 线程上更新图像控件
        Dispatcher.BeginInvoke(new Action(() => { StreamMediaFrameSource.Source = frame; }));
    }
}
