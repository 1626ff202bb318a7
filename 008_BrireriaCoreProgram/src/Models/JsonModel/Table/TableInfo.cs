using System.Collections.Generic;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Core.Program.Models.JsonModel.Table;

/// <summary>
/// Metadata of a table widget; the content says how it is shown.
/// </summary>
public class TableInfo
{
    public TableContent Content { get; set; } = new();
}

public class TableContent
{
    public DisplayStyle DisplayStyle { get; set; }

    public List<TextAttribute> TextAttributes { get; set; } = new();
}
