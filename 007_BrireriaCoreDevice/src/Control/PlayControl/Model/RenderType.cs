/*
 * Defines two render kinds; by declaration order SurfaceView is 0 and OpenGL is 1.
 */
namespace brireria.Core.Device.Control.PlayControl.Model
{
    /// <summary>
    /// 渲染类型
    /// </summary>
    public enum RenderType
    {
        SurfaceView,
        OpenGL
    }
}
