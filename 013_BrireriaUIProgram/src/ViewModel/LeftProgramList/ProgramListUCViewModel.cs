/*
 * Decides which program a device's program list should open, and supplies the view model for that
 * list. The resolver turns the available playlists and the device's related program record into an
 * intent plus an optional Uuid. The view model picks a JT or common child list from a constructor
 * flag and exposes it for binding.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Device.DAL.DBModel;
using Brireria.UI.Program.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    internal readonly record struct ProgramListTargetResolution(
        ProgramListLoadIntent Intent,
        string? TargetUuid);

    internal static class ProgramListTargetUuidResolver
    {
        /// <summary>
        /// With playlists [A, B], a related ProgramId of "B" gives LoadExisting "B", and "C" gives
        /// CreateDefault with null. A null or blank related ProgramId gives LoadExisting "A". An
        /// empty list always gives CreateDefault.
        /// </summary>
        internal static ProgramListTargetResolution Resolve(
            IReadOnlyList<ProgramModel> playlists,
            DeviceRelatedProgramsEntity? related)
        {
            if (playlists.Count == 0)
                return new ProgramListTargetResolution(
                    ProgramListLoadIntent.CreateDefault,
                    null);

            if (related != null && !string.IsNullOrWhiteSpace(related.ProgramId))
            {
                if (playlists.FirstOrDefault(x => x.Uuid == related.ProgramId) != null)
                {
                    return new ProgramListTargetResolution(
                        ProgramListLoadIntent.LoadExisting,
                        related.ProgramId);
                }

                return new ProgramListTargetResolution(
                    ProgramListLoadIntent.CreateDefault,
                    null);
            }

            return new ProgramListTargetResolution(
                ProgramListLoadIntent.LoadExisting,
                playlists[0].Uuid);
        }

        /// <summary>
        /// Unlike Resolve, this has no fallback to the first playlist. It is true only when the
        /// related ProgramId names a playlist in the list.
        /// </summary>
        internal static bool CanPrefetchEditLoad(
            IReadOnlyList<ProgramModel> playlists,
            DeviceRelatedProgramsEntity? related)
        {
            if (related == null || string.IsNullOrWhiteSpace(related.ProgramId))
                return false;

            return playlists.Any(x => x.Uuid == related.ProgramId);
        }
    }

    public class ProgramListUCViewModel : ViewModelBase
    {
        private ICommand? _loadedCommand;

        private LocalProgramListUCViewModel? _localProgramListUCDataContext;

        /// <summary>
        /// The flag fixes the child type once, at construction.
        /// </summary>
        public ProgramListUCViewModel(bool jsJT)
        {
            LocalProgramListUCDataContextChange(jsJT);
        }

        private void LocalProgramListUCDataContextChange(bool jsJT)
        {
            if (jsJT)
            {
                // The child forwards to the current callback, so setting
                // SelectJtProgramIdChangeAction afterwards still reaches this child.
                LocalProgramListUCDataContext = new LocalJTProgramListUCViewModel
                {
                    SelectJtProgramIdChangeAction = id => this.SelectJtProgramIdChangeAction?.Invoke(id),
                };
            }
            else
            {
                LocalProgramListUCDataContext = new LocalCommonProgramListUCViewModel();
            }
        }

        /// <summary>
        /// The command is created once and reused on later reads.
        /// </summary>
        public ICommand LoadedCommand => _loadedCommand ??= new DelegateCommand<object>(Loaded, (arg) => true);

        private void Loaded(object obj)
        {
        }

        /// <summary>
        /// Only the JT child forwards its program id changes through this callback. The common
        /// child never invokes it.
        /// </summary>
        public Action<int> SelectJtProgramIdChangeAction { get; set; }

        public LocalProgramListUCViewModel? LocalProgramListUCDataContext
        {
            get => _localProgramListUCDataContext;
            set => SetProperty(ref _localProgramListUCDataContext, value);
        }
    }
}
