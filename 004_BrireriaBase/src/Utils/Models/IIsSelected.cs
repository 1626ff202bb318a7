namespace Brireria.Base.Utils.Models;

/// <summary>
/// 选择接口
/// </summary>
public interface IIsSelected {
    /// <summary>
    /// Implementers should store this flag as state that can be both read and changed, since both
    /// accessors are required.
    /// </summary>
    public bool IsSelected {  get; set; }
}
