namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// A program in the JT protocol: its number on the terminal and the partial-update state.
/// </summary>
public class JtPlayListData : PlayListData
{
    public int JTProgramId { get; set; }

    public bool IsPartialUpdate { get; set; }

    public int PartialUpdateID { get; set; }
}
