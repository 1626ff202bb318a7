/*
 * Extension helpers for lists: merging without duplicates, grouping by key, projecting,
 * case-insensitive lookup, and in-place sorting of ObservableCollection. The grouping and
 * projection helpers return ObservableCollection instances, so their results can be bound
 * directly. The sort helpers compute the order on a separate list and then apply it through Move
 * calls. The collection therefore keeps its instance and raises move notifications instead of
 * being rebuilt. The sorts stop early if the collection's size changes while the moves are being
 * applied.
 */
using Brireria.Base.Log;
using System.Collections.ObjectModel;

namespace Brireria.Base.Utils.Helper;

public static class ListExtensions
{
    /// <summary>
    /// 合并两个列表
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <param name="source"></param>
    /// <param name="items"></param>
    /// <param name="comparer"></param>
    public static void TryAddAll<TSource>(this IList<TSource> source, IEnumerable<TSource> items, IEqualityComparer<TSource>? comparer = null)
    {
        // Null or empty input leaves source untouched. The set is seeded with source, so items
        // already present and repeats within items are both skipped, while the kept items are
        // appended in their original order. Example: source [1,2] with items [2,3,3] becomes
        // [1,2,3].
        if (items == null || items.Count() == 0) return;
        comparer ??= EqualityComparer<TSource>.Default;
        var hashSet = new HashSet<TSource>(source, comparer);
        foreach (var item in items)
        {
            //如果没有添加成功，进行下一个添加
            if (!hashSet.Add(item)) continue;
            source.Add(item);
        }
    }



    /// <summary>
    /// 获取分组后的集合
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TSource"></typeparam>
    /// <param name="source"></param>
    /// <param name="keySelector"></param>
    /// <returns></returns>
    public static Dictionary<TKey, IList<TSource>> GroupToDic<TKey, TSource>(this IList<TSource> source, Func<TSource, TKey> keySelector) where TKey : notnull
    {
        Dictionary<TKey, IList<TSource>> dictionary = new Dictionary<TKey, IList<TSource>>();
        foreach (var item in source)
        {
            var key = keySelector(item);
            // Null keys are dropped, so those items appear in no group.
            if (key == null) continue;
            if (dictionary.TryGetValue(key, out IList<TSource>? list))
            {
                list.Add(item);
            }
            else
            {
                // Each new group starts as an ObservableCollection holding its first item; later
                // items with the same key are appended in source order.
                dictionary.Add(key, new ObservableCollection<TSource> { item });
            }
        }
        return dictionary;
    }

    /// <summary>
    /// 类型转换
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TTarget"></typeparam>
    /// <param name="source"></param>
    /// <param name="convert"></param>
    /// <returns></returns>
    public static IList<TTarget> ConvertAll<TSource, TTarget>(this IList<TSource> source, Func<TSource, TTarget> convert)
    {
        // Results keep the source order and go into a new collection; source itself is not
        // changed.
        ObservableCollection<TTarget> list = new ObservableCollection<TTarget>();
        foreach (var item in source)
        {
            var target = convert(item);
            list.Add(target);
        }
        return list;
    }

    /// <summary>
    /// Ignore Case Contains
    /// </summary>
    /// <param name="list">Loaded files or other list object</param>
    /// <param name="value">File need to test</param>
    /// <returns></returns>
    public static bool ContainsIgnoreCase(this IList<string> list, string value)
    {
        foreach (var item in list)
        {
            // Ordinal comparison ignoring case, so culture rules play no part; an empty list
            // returns false.
            if (string.Equals(item, value, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }
}

public static class ObservableCollectionExtensions
{
    /// <summary>
    /// 基于 List.OrderBy 的 ObservableCollection 排序
    /// </summary>
    /// <typeparam name="T">List 元素类型</typeparam>
    /// <param name="collection">ObservableCollection list集合</param>
    /// <param name="keySelector">排序键选择器，返回可比较的键</param>
    public static void Sort<T>(this ObservableCollection<T> collection, Func<T, IComparable> keySelector)
    {
        if (collection == null)
        {
            NLogHelper.LogDebug(LogModuleType.Player, $"ObservableCollection.Sort 失败: 集合为空");
            return;
        }

        if (collection.Count <= 1)
        {
            NLogHelper.LogDebug(LogModuleType.Player, $"ObservableCollection.Sort 取消: 集合元素数量 <= 1, 无需排序");
            return;
        }

        // 记录排序前的信息
        int originalCount = collection.Count;
        NLogHelper.LogDebug(LogModuleType.Player, $"开始对 ObservableCollection 排序: 元素数量={originalCount}, 类型={typeof(T).Name}");

        // 创建副本并排序
        try
        {
            // OrderBy is a stable sort, so items with equal keys keep their relative order in the
            // copy.
            List<T> sorted = collection.OrderBy(keySelector).ToList();

            // 验证排序结果数量
            if (sorted.Count != originalCount)
            {
                NLogHelper.LogInfo(LogModuleType.Player, $"ObservableCollection.Sort 警告: 排序前后数量不一致 - 原始={originalCount}, 排序后={sorted.Count}");
            }

            // 使用 Move 方法更新位置
            for (int i = 0; i < sorted.Count; i++)
            {
                // A Move can run CollectionChanged handlers that edit the collection. Any change
                // in count ends the sort and leaves the collection only partly ordered.
                if (collection.Count != originalCount)
                {
                    NLogHelper.LogInfo(LogModuleType.Player, $"ObservableCollection.Sort 失败: 排序过程中集合被修改 - 原始={originalCount}, 当前={collection.Count}, 索引={i}");
                    return;
                }

                // Positions before i already hold sorted[0..i-1], so each step places one more
                // item. Example: [c,a,b] sorts to [a,b,c]. At i=0, a moves from 1 to 0, giving
                // [a,c,b]. At i=1, b moves from 2 to 1, giving [a,b,c]. At i=2, c is already in
                // place.
                int currentIndex = collection.IndexOf(sorted[i]);
                // An element missing from the collection is logged and skipped; it does not end
                // the sort.
                if (currentIndex == -1)
                {
                    NLogHelper.LogInfo(LogModuleType.Player, $"ObservableCollection.Sort 警告: 元素不在集合中 - 索引={i}, 元素={sorted[i]}");
                    continue;
                }

                if (currentIndex != i)
                {
                    // 验证索引有效性
                    if (currentIndex >= collection.Count || i >= collection.Count)
                    {
                        NLogHelper.LogInfo(LogModuleType.Player, $"ObservableCollection.Sort 失败: 索引越界 - currentIndex={currentIndex}, targetIndex={i}, count={collection.Count}");
                        return;
                    }

                    collection.Move(currentIndex, i);
                }
            }

            NLogHelper.LogDebug(LogModuleType.Player, $"ObservableCollection.Sort 完成: 排序成功, 元素数量={collection.Count}");
        }
        catch (ArgumentOutOfRangeException ex)
        {
            NLogHelper.LogError(LogModuleType.Player, $"ObservableCollection.Sort 异常: 索引越界 - 当前数量={collection.Count}, 原始数量={originalCount}", ex);
        }
        catch (InvalidOperationException ex)
        {
            NLogHelper.LogError(LogModuleType.Player, $"ObservableCollection.Sort 异常: 集合在迭代过程中被修改 - 当前数量={collection.Count}, 原始数量={originalCount}", ex);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Player, $"ObservableCollection.Sort 异常: 未知错误 - 类型={ex.GetType().Name}, 当前数量={collection.Count}, 原始数量={originalCount}", ex);
        }
    }

    /// <summary>
    /// 基于比较器排序
    /// </summary>
    public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
    {
        if (collection == null || collection.Count <= 1 || comparison == null)
            return;

        int originalCount = collection.Count;

        try
        {
            // Comparer.Create wraps the comparison, so the same stable OrderBy and Move pass as
            // the key-selector overload can be used.
            List<T> sorted = collection.OrderBy(x => x, Comparer<T>.Create(comparison)).ToList();

            for (int i = 0; i < sorted.Count; i++)
            {
                if (collection.Count != originalCount)
                {
                    NLogHelper.LogInfo(LogModuleType.Player, $"ObservableCollection.Sort(Comparison) 中断: 排序过程中集合被修改 原始={originalCount} 当前={collection.Count}");
                    return;
                }

                int currentIndex = collection.IndexOf(sorted[i]);
                // Unlike the key-selector overload, this one skips missing elements without
                // logging, and logs nothing on success or when there is nothing to sort.
                if (currentIndex >= 0 && currentIndex != i)
                {
                    collection.Move(currentIndex, i);
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Player, $"ObservableCollection.Sort(Comparison) 异常: {ex.GetType().Name} 当前={collection.Count} 原始={originalCount}", ex);
        }
    }
}
