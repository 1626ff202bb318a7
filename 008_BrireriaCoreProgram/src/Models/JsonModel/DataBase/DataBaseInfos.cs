using Brireria.Core.Program.Models.JsonModel.Table;

namespace Brireria.Core.Program.Models.JsonModel.DataBase;

/// <summary>
/// Metadata of a database widget, shown on the terminal as a table.
/// </summary>
public class DataBaseInfos
{
    public TableContent Content { get; set; } = new();
}
