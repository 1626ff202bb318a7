/*
 * Relabels groups of MemberValue items: each group's Key is replaced by the localized text of a
 * resource key carried by its items. UpdateKey changes the groups in place and returns nothing; a
 * null list is ignored.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brireria.Core.Program.Models.JsonModel;

public class GroupData : ViewModelBase
{
    private string _key;

    public string Key
    {
        get => _key;
        set => SetProperty(ref _key, value);
    }

    public ObservableCollection<MemberValue> Items { get; set; }

    /// <summary>
    /// 将列表按照第一个列表项的key值更新所有的key
    /// </summary>
    /// <param name="groupDatas"></param>
    public static void UpdateKey(List<GroupData> groupDatas)
    {
        if (groupDatas == null)
        {
            return;
        }
        foreach (var item in groupDatas)
        {
            // Uses the first item whose TypeResourceKey is non-empty, not necessarily the first
            // item. A null Items collection yields a null key, so that group is skipped.
            var key = item.Items?.ToList()?.FirstOrDefault((x) => !string.IsNullOrEmpty(x.TypeResourceKey))?.TypeResourceKey;
            if (!string.IsNullOrEmpty(key))
            {
                var result = ResourceDictionaryManager.GetResource(key);
                // Key is overwritten only when the lookup gives non-empty text, so a missing
                // resource keeps the old Key.
                if (!string.IsNullOrEmpty(result))
                {
                    item.Key = result;
                }
            }
        }
    }
}
