using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;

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

    /// <summary>
    /// A choice whose text comes from the resource key when the resources hold it, else the
    /// fallback text (which then stays in every language).
    /// </summary>
    private static MemberValue Choice(string resourceKey, string fallback, int mvalue, string svalue)
    {
        var text = resourceKey.GetResourceObj<string>(null);
        return new MemberValue
        {
            Member = text ?? fallback,
            ResourceKey = text != null ? resourceKey : null,
            Mvalue = mvalue,
            Svalue = svalue
        };
    }

    /// <summary>
    /// Entry animations (AnimationType), in enum order; the n-th takes resource "AnimationType{n}",
    /// so "AnimationType1" is no animation. Type groups the families of sixteen values (resource
    /// "AnimationGroup{value / 16}" when the resources hold it).
    /// </summary>
    public List<MemberValue> GetAnimationTypeList()
    {
        return Enum.GetValues<AnimationType>().Select((type, i) =>
        {
            var item = Choice($"AnimationType{i + 1}", type.ToString(), (int)type, type.ToString());
            var group = Choice($"AnimationGroup{(int)type / 16}", $"{(int)type / 16}", 0, null);
            item.Type = group.Member;
            item.TypeResourceKey = group.ResourceKey;
            return item;
        }).ToList();
    }

    /// <summary>
    /// Entry animations a Jt device plays: none, the four move-ins and the four marquees.
    /// </summary>
    public static List<MemberValue> GetJtAnimationTypeList()
    {
        AnimationType[] jt =
        [
            AnimationType.NONE_RENDER, AnimationType.LEFT_MOVE_IN, AnimationType.TOP_MOVE_IN, AnimationType.RIGHT_MOVE_IN,
            AnimationType.BOTTOM_MOVING_IN, AnimationType.MARQUEE_LEFT, AnimationType.MARQUEE_UP, AnimationType.MARQUEE_RIGHT,
            AnimationType.MARQUEE_DOWN
        ];
        var all = new MemberValue().GetAnimationTypeList();
        return jt.Select(t => all.First(m => m.Mvalue == (int)t)).ToList();
    }

    /// <summary>
    /// Scroll directions; Svalue is the MoveType name. Without vertical only left and right.
    /// </summary>
    public List<MemberValue> GetScrollType10(bool includeVertical = true)
    {
        var types = includeVertical
            ? new[] { MoveType.MARQUEE_LEFT, MoveType.MARQUEE_RIGHT, MoveType.MARQUEE_UP, MoveType.MARQUEE_DOWN }
            : new[] { MoveType.MARQUEE_LEFT, MoveType.MARQUEE_RIGHT };
        return types.Select(t => Choice($"ScrollType_{t}", t.ToString(), (int)t, t.ToString())).ToList();
    }

    /// <summary>
    /// Border kinds of a window; Mvalue is the BorderType value.
    /// </summary>
    public static ObservableCollection<MemberValue> GetBorderType()
    {
        return new(Enum.GetValues<BorderType>().Select(t => Choice($"BorderType_{t}", t.ToString(), (int)t, t.ToString())));
    }

    /// <summary>
    /// Colour border styles; Mvalue is Border.Style (1 to 5; 0 is no border, higher styles are image borders).
    /// </summary>
    public static ObservableCollection<MemberValue> GetColorBorderStyles()
    {
        return new(Enumerable.Range(1, 5).Select(i => Choice($"BorderStyle{i}", i.ToString(), i, i.ToString())));
    }

    /// <summary>
    /// Sets the colour border style texts again in the current language.
    /// </summary>
    public static void UpdateColorBorderStyles(List<MemberValue> list) => UpdateMember(list);

    /// <summary>
    /// The analog clock dials shipped with the program; Svalue is the image name in
    /// AnalogClock.BackgroundImgPath.
    /// </summary>
    public static ObservableCollection<MemberValue> GetDialStyleList()
    {
        return new(Enumerable.Range(1, 4).Select(i => new MemberValue
        {
            Member = $"clock{i:00}",
            Mvalue = i,
            Svalue = $"clock{i:00}.png",
            ImagePath = Path.Combine(AnalogClock.BackgroundImgPath, $"clock{i:00}.png")
        }));
    }
}
