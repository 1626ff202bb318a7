/*
 * Holds a list of sort settings, which the constructor creates empty instead of leaving null.
 */
using System.Collections.Generic;

namespace Brireria.Base.Uitls.Models;
    public class DfValueConfigFile
    {
        public DfValueConfigFile()
        {
            SortConfigs = new List<SortConfigItem>();
        }

        public List<SortConfigItem> SortConfigs { get; set; } 
    }
