using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// One choice of an option list: the shown text (Member, from the resource ResourceKey), its value
/// as a number (Mvalue) and as text (Svalue), and for pattern borders the image and frame width.
/// </summary>
public class MemberValue
{
    public string Member { get; set; }

    public int Mvalue { get; set; }

    public string Svalue { get; set; }

    public string ResourceKey { get; set; }

    /// <summary>
    /// Resource of the group the choice belongs to (GroupData.UpdateKey).
    /// </summary>
    public string TypeResourceKey { get; set; }

    public string Type { get; set; }

    public string ImagePath { get; set; }

    public int PatternBorderWidth { get; set; }

    /// <summary>
    /// The pattern borders of PatternBorderCatalog; Svalue is the image's name on the terminal
    /// ("{md5}.bmp"), ImagePath the image shipped with the program (Resources/Border).
    /// </summary>
    public static ObservableCollection<MemberValue> PatternBorderStyles { get; } = new(
        PatternBorderCatalog.Entries.Select(e => new MemberValue
        {
            Member = Path.GetFileNameWithoutExtension(e.FileName),
            Mvalue = e.Mvalue,
            Svalue = e.Svalue,
            ImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Border", e.FileName),
            PatternBorderWidth = e.BorderWidth
        }));

    /// <summary>
    /// Sets Member again from ResourceKey in the current language.
    /// </summary>
    public static void UpdateMember(List<MemberValue> list)
    {
        foreach (var item in list ?? [])
        {
            if (!string.IsNullOrEmpty(item?.ResourceKey))
            {
                item.Member = ResourceDictionaryManager.GetResource(item.ResourceKey);
            }
        }
    }

    /// <summary>
    /// Layout styles of an environment-monitoring (real-time) widget; Svalue "1" to "4" as
    /// RealTimeMediaInfo.ConvertStyle reads them.
    /// </summary>
    public List<MemberValue> GetStyleRT()
    {
        var list = Enumerable.Range(1, 4).Select(i => new MemberValue
        {
            Mvalue = i,
            Svalue = i.ToString(),
            ResourceKey = $"RealTime_Style{i}"
        }).ToList();
        UpdateMember(list);
        return list;
    }
}
