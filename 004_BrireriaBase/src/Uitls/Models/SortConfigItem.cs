/*
 * Pairs a sortable item with the column it is sorted on and the sort direction.
 */
using Brireria.Base.Uitls.Enums;

namespace Brireria.Base.Uitls.Models;
    public class SortConfigItem
    {
        public SortConfigItemNameEnum ItemName { get; set; }

        public SortColumnTypeEnum ColumnName { get; set; }

        public SortEnum SortWay { get; set; }
    }
