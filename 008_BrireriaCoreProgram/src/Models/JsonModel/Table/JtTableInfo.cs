using System.Collections.Generic;

namespace Brireria.Core.Program.Models.JsonModel.Table;

/// <summary>
/// Contents of a JT table: its rows of cell texts.
/// </summary>
public class JtTableInfo
{
    public List<List<string>> Rows { get; set; } = new();
}
