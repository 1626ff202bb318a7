/*
 * Hosts one group setting detail page at a time. The constructor registers each page's UserControl
 * in a private service container, along with its view model type when the view carries
 * InjectViewModelAttribute, and then builds the provider once. OnNavigatedTo chooses the page from
 * the "ViewType" parameter, resolves the view and its view model, wires up the title and the
 * button visibility callback, and exposes the view as CurrentView. The read back and apply
 * commands, language changes and tree selection changes are all forwarded to the current page's
 * view model. The language event subscription lasts from navigation until OnNavigatedAway or
 * OnUnLoad.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.ViewModel.Group
{
    public class GroupMonitorHomeSettingDetailsViewModel : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
    {
        /// <summary>
        /// Collects registrations only while the constructor runs. _serviceProvider is built once
        /// at the end of the constructor, so anything added later is not seen by it.
        /// </summary>
        private ServiceCollection _services = new ServiceCollection();
        /// <summary>
        /// Maps each page key to its view type. Several keys may share one view type, as
        /// GroupScreenState and GroupPictureAndSound do in the constructor.
        /// </summary>
        private Dictionary<GroupMonitorHomeSettingDetailsViewType, System.Type> _viewTypeDict = new Dictionary<GroupMonitorHomeSettingDetailsViewType, System.Type>();
        /// <summary>
        /// Keyed by the view type's Type.ToString(), which is the same string InjectViewModelToView
        /// later builds from the instance's runtime type.
        /// </summary>
        private Dictionary<string, System.Type> _viewModelTypeDict = new Dictionary<string, System.Type>();

        private string _title = string.Empty;

        /// <summary>
        /// Records whether LanguageChanged is attached to CommonAppConfig.AppLanguageChanged. This
        /// lets removal happen only once and keeps re-subscription from stacking handlers.
        /// </summary>
        private bool _languageSubscribed;

        public string Title
        {
            set => SetProperty(ref _title, value);
            get => _title;
        }

        #region 通信相关
        /// <summary>
        /// Root provider. Scoped registrations resolved from it without a scope are cached by it,
        /// so each view and view model type yields the same instance on every navigation for this
        /// object's lifetime.
        /// </summary>
        private System.IServiceProvider _serviceProvider;
        private UserControl? _currentView;

        public UserControl? CurrentView
        {
            set => SetProperty(ref _currentView, value);
            get => _currentView;
        }

        /// <summary>
        /// Both buttons start visible. Only the current page's view model can hide them, through
        /// OnUpdateParentHandle.
        /// </summary>
        private bool _isShowReadBackBtn = true;
        private bool _isShowApplyBtn = true;
        public bool IsShowReadBackBtn
        {
            set => SetProperty(ref _isShowReadBackBtn, value);
            get => _isShowReadBackBtn;
        }
        public bool IsShowApplyBtn
        {
            set => SetProperty(ref _isShowApplyBtn, value);
            get => _isShowApplyBtn;
        }

        private bool _isReadLoading = false;
        public bool IsReadLoading
        {
            set => SetProperty(ref _isReadLoading, value);
            get => _isReadLoading;
        }

        private bool _isApplyLoading = false;
        public bool IsApplyLoading
        {
            set => SetProperty(ref _isApplyLoading, value);
            get => _isApplyLoading;
        }

        #endregion

        #region Command
        private ICommand _backCommand;

        public ICommand BackCommand
        {
            get
            {
                // Each command is created on first access and then cached. The always-true
                // predicate keeps the button enabled.
                return _backCommand ?? (_backCommand = new DelegateCommand<object>(OnBackAction, arg => { return true; }));
            }
        }

        private ICommand _readBackCommand;
        public ICommand ReadBackCommand
        {
            get
            {
                return _readBackCommand ?? (_readBackCommand = new DelegateCommand<object>(OnReadBackAction, arg => { return true; }));
            }
        }

        private ICommand _applyCommand;
        public ICommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand = new DelegateCommand<object>(OnApplyAction, arg => { return true; }));
            }
        }
        #endregion

        /// <summary>
        /// Wraps the awaited read back of the current page in IsReadLoading. When the page's view
        /// model is not an AbsSettingControlViewModel, the flag is just switched on and off. The
        /// success popup formats Title into the resource text and appears only when OnReadBack
        /// returns true; a false result shows nothing here.
        /// </summary>
        private async void OnReadBackAction(object obj)
        {
            IsReadLoading = true;
            if((CurrentView?.DataContext as AbsSettingControlViewModel) is { } vm)
            {
                if (await vm.OnReadBack())
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, string.Format(ResourceDictionaryManager.GetResource("Common_ReadBackSuccess"), Title), null, 3);
                }
            }
            IsReadLoading = false;
        }

        /// <summary>
        /// Same flow as OnReadBackAction, using IsApplyLoading, OnApply and the apply success text
        /// instead.
        /// </summary>
        private async void OnApplyAction(object obj)
        {
            IsApplyLoading = true;
            if((CurrentView?.DataContext as AbsSettingControlViewModel) is { } vm)
            {
                if (await vm.OnApply())
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), Title), null, 3);
                }
            }
            IsApplyLoading = false;
        }

        /// <summary>
        /// Registers the four page keys and then builds the provider. Any further registration must
        /// therefore come before the last statement.
        /// </summary>
        public GroupMonitorHomeSettingDetailsViewModel()
            : base(false)
        {
            AddControlViewKeyedScoped<GroupScreenStateView>(GroupMonitorHomeSettingDetailsViewType.GroupScreenState);
            AddControlViewKeyedScoped<GroupScreenStateView>(GroupMonitorHomeSettingDetailsViewType.GroupPictureAndSound);
            AddControlViewKeyedScoped<GroupPowerControlView>(GroupMonitorHomeSettingDetailsViewType.GroupPowerControl);
            AddControlViewKeyedScoped<GroupTimeSynchronizationView>(GroupMonitorHomeSettingDetailsViewType.GroupTimeSynchronization);

            _serviceProvider = _services.BuildServiceProvider();
        }
        /// <summary>
        /// Registers view T as scoped under the page key. When T or a base class carries
        /// InjectViewModelAttribute, its view model type is registered too. TryAdd keeps the first
        /// mapping for a repeated key, while AddScoped adds another descriptor on every call.
        /// </summary>
        protected void AddControlViewKeyedScoped<T>(GroupMonitorHomeSettingDetailsViewType type) where T : UserControl
        {
            var viewType = typeof(T);
            _viewTypeDict.TryAdd(type, viewType);
            _services.AddScoped<T>();
            if (viewType.GetCustomAttributes(typeof(InjectViewModelAttribute), true).FirstOrDefault() is InjectViewModelAttribute injectView)
            {
                _viewModelTypeDict.TryAdd(viewType.ToString(), injectView.ViewModelType);
                _services.AddScoped(injectView.ViewModelType);
            }
        }

        /// <summary>
        /// Subscribes to language changes first, which also refreshes Title from whatever view is
        /// still current. The page changes only when parameter has a "ViewType" entry of the exact
        /// enum type and that key was registered; otherwise CurrentView stays as it was.
        /// </summary>
        public void OnNavigatedTo(Dictionary<string, object>? parameter = null)
        {
            EnsureLanguageSubscription();
            if (parameter is not null)
            {
                if (parameter.ContainsKey("ViewType"))
                {
                    var type = parameter["ViewType"];
                    // This is an exact runtime type check, so a boxed int or a different enum
                    // carrying the same value is ignored rather than converted.
                    if (type.GetType() == typeof(GroupMonitorHomeSettingDetailsViewType))
                    {
                        if (_viewTypeDict.TryGetValue((GroupMonitorHomeSettingDetailsViewType)type, out var item))
                        {
                            // If this yields null, InjectViewModelToView clears CurrentView.
                            var userControlView = _serviceProvider.GetService(item) as UserControl;
                            InjectViewModelToView(userControlView, parameter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes userControl the current view and then gives it a view model. A view implementing
        /// ISettingDetailControlView can attach its own by returning true from AttachViewModel, and
        /// its DataContext is then left alone; otherwise the resolved instance becomes the
        /// DataContext. The resulting DataContext is attached only if the view type has a
        /// registered view model and the DataContext implements ISettingControlViewModel.
        /// </summary>
        private void InjectViewModelToView(UserControl? userControl, Dictionary<string, object>? parameter = null)
        {
            CleanupCurrentView();
            CurrentView = userControl;
            if (userControl is not null)
            {
                if (_viewModelTypeDict.TryGetValue(userControl.GetType().ToString(), out var item))
                {
                    var vm = _serviceProvider.GetService(item);
                    if (vm is not null && (userControl as ISettingDetailControlView)?.AttachViewModel(parameter) != true)
                    {
                        userControl.DataContext = vm;
                    }
                    if (userControl.DataContext is ISettingControlViewModel settingVm)
                    {
                        AttachedViewMdoel(settingVm, parameter);
                    }
                }
            }
        }

        private void CleanupCurrentView()
        {
        }

        /// <summary>
        /// The LanguageType argument is not read; Title comes from the current view model's
        /// GetTitle.
        /// </summary>
        private void LanguageChanged(object? sender, LanguageType e)
        {
            if ((CurrentView?.DataContext as ISettingControlViewModel) is { } vm)
            {
                Title = vm.GetTitle();
            }
        }

        /// <summary>
        /// The title is set and the parent callback is installed before OnAttached, so button
        /// visibility updates raised during attachment already reach this object.
        /// </summary>
        private void AttachedViewMdoel(ISettingControlViewModel vm, Dictionary<string, object>? parameter)
        {
            Title = vm.GetTitle();
            vm.SetOnUpdateParentHandle(OnUpdateParentHandle);
            vm.OnAttached(SelectedTreeItemModel, parameter);
        }

        /// <summary>
        /// Each flag is nullable, and a null flag leaves that button's visibility unchanged. A page
        /// can therefore change one button without touching the other.
        /// </summary>
        private void OnUpdateParentHandle(MonitorHomeSettingUpdateInfo obj)
        {
            if (obj.IsShowApplyBtn is { } showApply)
            {
                IsShowApplyBtn = showApply;
            }
            if (obj.IsShowReadBackBtn is { } showRead)
            {
                IsShowReadBackBtn = showRead;
            }
        }

        public void OnPageShow()
        {
        }

        public void OnPageHide()
        {
        }

        public bool CanNavigatedAway()
        {
            return true;
        }

        /// <summary>
        /// Detaches the language handler and drops the view reference. The view and view model
        /// instances stay cached in _serviceProvider and are reused on the next navigation to the
        /// same page.
        /// </summary>
        public void OnNavigatedAway()
        {
            CleanupCurrentView();
            RemoveLanguageSubscription();
            CurrentView = null;
        }

        public override void OnUnLoad()
        {
            RemoveLanguageSubscription();
            base.OnUnLoad();
        }

        /// <summary>
        /// Removes the handler before adding it, so repeated navigations leave exactly one
        /// subscription. It then runs LanguageChanged once so Title matches the current language
        /// straight away.
        /// </summary>
        private void EnsureLanguageSubscription()
        {
            if (_languageSubscribed)
            {
                CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            }
            CommonAppConfig.AppLanguageChanged += LanguageChanged;
            _languageSubscribed = true;
            LanguageChanged(this, CommonAppConfig.AppCurrentLanguage);
        }

        private void RemoveLanguageSubscription()
        {
            if (!_languageSubscribed)
            {
                return;
            }
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            _languageSubscribed = false;
        }

        /// <summary>
        /// The router property is nullable; when no router is set, Back does nothing.
        /// </summary>
        private void OnBackAction(object obj)
        {
            RouterManager.Instance.GroupMonitorHomeSettingRouter?.GoBack();
        }

        /// <summary>
        /// Only an AbsSettingControlViewModel gets the refreshed title and the new tree item. A
        /// page whose view model only implements ISettingControlViewModel is skipped.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel treeItemModel)
        {
            if ((CurrentView?.DataContext as AbsSettingControlViewModel) is { } vm)
            {
                Title = vm.GetTitle();
                vm.OnTreeItemModelChanged(treeItemModel);
            }
        }

        /// <summary>
        /// Base handling runs first, then the current page gets a refreshed title and the new
        /// device list.
        /// </summary>
        protected override void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            base.OnTreeDeviceItemListSelectChanged(treeDeviceModelList);
            if ((CurrentView?.DataContext as AbsSettingControlViewModel) is { } vm)
            {
                Title = vm.GetTitle();
                vm.OnUpdateTreeDeviceModelList(treeDeviceModelList);
            }
        }
    }
}
