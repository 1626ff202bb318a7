/*
 * Backs a program picker that filters a list of PlayListData by name, marks one item as chosen
 * through its IsSelected flag and passes that item to a caller-supplied callback on confirm. Both
 * visibility and selection live on the items themselves, so the view and this class share those
 * flags.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Brireria.UI.Program.ViewModel.Component
{
    public class SelectProgramViewModel : ViewModelBase
    {
        public SelectProgramViewModel()
        {
        }

        private string _searchText = string.Empty;

        /// <summary>
        /// Setting this does not refilter the list, so SearchTextChanged must be called afterwards.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// A blank or whitespace filter shows every item. Otherwise matching is a case-sensitive
        /// substring test, so "News" matches "Morning News" but not "morning news".
        /// </summary>
        public void SearchTextChanged()
        {
            var list = ProgramList.ToList();

            foreach (var item in list)
            {
                item.IsVisibility = (string.IsNullOrWhiteSpace(_searchText) || item.Name.Contains(_searchText));
            }

            IsShowSecrchNoneText = !ProgramList.Any(x => x.IsVisibility);
        }

        private bool _isShowSecrchNoneText;
        public bool IsShowSecrchNoneText
        {
            get => _isShowSecrchNoneText;
            set => SetProperty(ref _isShowSecrchNoneText, value);
        }

        private ObservableCollection<PlayListData> _programList = new ObservableCollection<PlayListData>();

        public ObservableCollection<PlayListData> ProgramList
        {
            get => _programList;
            set
            {
                SetProperty(ref _programList, value);
                // A newly assigned list may already carry a selected item, so confirm availability
                // is derived from its flags.
                ConfirmIsEnabled = _programList.Any(x => x.IsSelected);
            }
        }

        private PlayListData _selectedProgram;

        /// <summary>
        /// Confirm and selection logic read the IsSelected flags, not this property.
        /// </summary>
        public PlayListData SelectedProgram
        {
            get => _selectedProgram;
            set => SetProperty(ref _selectedProgram, value);
        }

        private bool _confirmIsEnabled;

        public bool ConfirmIsEnabled
        {
            get => _confirmIsEnabled;
            set => SetProperty(ref _confirmIsEnabled, value);
        }

        public Action<PlayListData> ConfirmAction;

        public ICommand ConfirmCommand => new DelegateCommand<object>((res) =>
        {
            // This passes null when nothing is flagged as selected.
            ConfirmAction?.Invoke(ProgramList.FirstOrDefault(x => x.IsSelected));
        }, (arg) => true);

        public ICommand SelectionChangedCommand => new DelegateCommand<object>((res) =>
        {
            // Items that fail IsProgramCheckPass are ignored, and the previous selection stays.
            if (res is PlayListData playListData && playListData.IsProgramCheckPass)
            {
                SelectProgram(playListData);
            }
        }, (arg) => true);

        /// <summary>
        /// All flags are cleared first so at most one item is selected. Passing null clears the
        /// selection and disables confirm.
        /// </summary>
        public void SelectProgram(PlayListData item = null)
        {
            foreach (var program in ProgramList)
            {
                program.IsSelected = false;
            }

            if (item != null)
            {
                item.IsSelected = true;
            }

            ConfirmIsEnabled = (item != null);

            IsShowSecrchNoneText = !ProgramList.Any(x => x.IsVisibility);
        }
    }
}
