using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program.Models.Entity;

/// <summary>
/// A row of the Playlist table: the program's JSON body and the columns listed beside it.
/// TotalDuration is -1 while the running time is still to be worked out.
/// </summary>
public class PlaylistEntity : DBBaseEntity
{
    [Key]
    public string Uuid { get; set; }

    public string Name { get; set; }

    public string PickPolicy { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public string Thumbpath { get; set; }

    public string Desc { get; set; }

    public string RisplayScreen { get; set; }

    public string Series { get; set; }

    public string Equipment { get; set; }

    public ProgramType ProgramType { get; set; }

    public string PlaylistJson { get; set; }

    public long TotalDuration { get; set; } = -1;
}
