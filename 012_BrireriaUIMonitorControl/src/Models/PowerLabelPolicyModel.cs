/*
 * Bindable group of timing policies under one type label, with an enable flag. The type and the
 * policy collection both start empty, and replacing either goes through SetProperty.
 */
using Brireria.Base.Uitls.Models;
using System;
using System.Collections.ObjectModel;

namespace Brireria.UI.MonitorControl.Models
{
    public class PowerLabelPolicyModel : ViewModelBase
    {
        private string _type = string.Empty;
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetProperty(ref _type, value);
            }
        }


        private bool _enable;
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                SetProperty(ref _enable, value);
            }
        }

        /// <summary>
        /// Created up front so callers can add policies without a null check.
        /// </summary>
        private ObservableCollection<PowerTimingPolicyModel> _powerTimingPolicyList = new ObservableCollection<PowerTimingPolicyModel>();
        public ObservableCollection<PowerTimingPolicyModel> PowerTimingPolicyList
        {
            get { return _powerTimingPolicyList; }
            set { SetProperty(ref _powerTimingPolicyList, value); }
        }
    }
}
