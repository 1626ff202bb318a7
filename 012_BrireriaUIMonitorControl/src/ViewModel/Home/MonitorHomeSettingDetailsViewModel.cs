/*
 * Shows one settings detail page at a time inside the home settings area, picking the page from an
 * enum key passed on navigation. The constructor maps each key to a UserControl type and records
 * the view model type named by that view's InjectViewModel attribute, registering both in a
 * private service collection whose provider is built once. OnNavigatedTo resolves the view, binds
 * its view model or lets the view bind one, then hands that child the selected tree item, the
 * navigation parameters and a callback that toggles the read-back and apply buttons. Read-back,
 * apply, language and tree-selection events go to whatever view model sits in CurrentView's
 * DataContext.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.ExternalDevice;
using Brireria.UI.MonitorControl.View.Time;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;
using System.Reflection.Metadata;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    public class MonitorHomeSettingDetailsViewModel : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
    {
        /// <summary>
        /// Tracks whether LanguageChanged is attached to AppLanguageChanged, so
        /// RemoveLanguageSubscription detaches only a handler that was actually added.
        /// </summary>
        private bool _languageSubscribed;

        #region private

        private ServiceCollection _services = new ServiceCollection();
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// Several keys share one view type: ControlPicture, ControlPictureColor, ImageAndSound and
        /// ScreenState all resolve ControlPictureView. Only the navigation parameters passed to the
        /// child tell them apart.
        /// </summary>
        private Dictionary<MonitorHomeSettingDetailsViewType, Type> _viewTypeDict = new Dictionary<MonitorHomeSettingDetailsViewType, Type>();
        /// <summary>
        /// Keyed by the view's full type name from Type.ToString(), not by the Type itself, and
        /// holds the view model type that the view's attribute names.
        /// </summary>
        private Dictionary<string, Type> _viewModelTypeDict = new Dictionary<string, Type>();

        #endregion

        private UserControl _currentView;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public UserControl CurrentView { get => _currentView; set => SetProperty(ref _currentView, value); }

        private string _title = string.Empty;

        /// <summary>
        /// Both button flags start as shown and change only through OnUpdateParentHandle. A value
        /// set by one child therefore stays in force on later pages until a child sets it again.
        /// </summary>
        private bool _isShowReadBackBtn = true;

        public bool IsShowReadBackBtn
        {
            get { return _isShowReadBackBtn; }
            set { SetProperty(ref _isShowReadBackBtn, value); }
        }

        private bool _isShowApplyBtn = true;

        public bool IsShowApplyBtn
        {
            get { return _isShowApplyBtn; }
            set { SetProperty(ref _isShowApplyBtn, value); }
        }
        private bool _isReadLoading;
        public bool IsReadLoading
        {
            get { return _isReadLoading; }
            set { SetProperty(ref _isReadLoading, value); }
        }

        private bool _isApplyLoading;
        public bool IsApplyLoading
        {
            get { return _isApplyLoading; }
            set { SetProperty(ref _isApplyLoading, value); }
        }
        public MonitorHomeSettingDetailsViewModel() : base(false)
        {
            this.AddControlViewKeyedScoped<InputSourceControlView>(MonitorHomeSettingDetailsViewType.InputSource);
            this.AddControlViewKeyedScoped<ExternalDeviceView>(MonitorHomeSettingDetailsViewType.ExternalDevice);
            this.AddControlViewKeyedScoped<AboutScreenPage>(MonitorHomeSettingDetailsViewType.AboutScreen);
            this.AddControlViewKeyedScoped<ControlPictureView>(MonitorHomeSettingDetailsViewType.ControlPicture);
            this.AddControlViewKeyedScoped<ControlPictureView>(MonitorHomeSettingDetailsViewType.ControlPictureColor);
            this.AddControlViewKeyedScoped<NetworkControlView>(MonitorHomeSettingDetailsViewType.NetworkControl);
            this.AddControlViewKeyedScoped<ScreenCtrlSettingTimeView>(MonitorHomeSettingDetailsViewType.ControlTime);
            this.AddControlViewKeyedScoped<ProgramControlPage>(MonitorHomeSettingDetailsViewType.ProgramControl);
            this.AddControlViewKeyedScoped<PowerControlView>(MonitorHomeSettingDetailsViewType.PowerScheduleControl);
            this.AddControlViewKeyedScoped<PowerControlView>(MonitorHomeSettingDetailsViewType.PowerControl);
            this.AddControlViewKeyedScoped<CloudServerControlView>(MonitorHomeSettingDetailsViewType.CloudServerControl);
            // The home cards navigate with their own keys; each is served by the view of its feature.
            this.AddControlViewKeyedScoped<NetworkControlView>(MonitorHomeSettingDetailsViewType.Network);
            this.AddControlViewKeyedScoped<CloudServerControlView>(MonitorHomeSettingDetailsViewType.CloudServer);
            this.AddControlViewKeyedScoped<ScreenCtrlSettingTimeView>(MonitorHomeSettingDetailsViewType.TimeSynchronization);
            this.AddControlViewKeyedScoped<ControlPictureView>(MonitorHomeSettingDetailsViewType.ImageAndSound);
            this.AddControlViewKeyedScoped<ControlPictureView>(MonitorHomeSettingDetailsViewType.ScreenState);
            this.AddControlViewKeyedScoped<ProgramControlPage>(MonitorHomeSettingDetailsViewType.FreezeFrame);
            this.AddControlViewKeyedScoped<ExternalDeviceView>(MonitorHomeSettingDetailsViewType.ChildDevice);
            this.AddControlViewKeyedScoped<PowerControlView>(MonitorHomeSettingDetailsViewType.Restart);
            this.AddControlViewKeyedScoped<PowerControlView>(MonitorHomeSettingDetailsViewType.RelayPowerSupply);

            // BuildServiceProvider takes the registrations made above; no scope is ever created,
            // so each scoped view and view model resolved from this root provider comes back as
            // the same instance on every later navigation to that type.
            _serviceProvider = _services.BuildServiceProvider();
        }

        /// <summary>
        /// Re-reads the title from the current child when the app language changes. With no view,
        /// or a DataContext that is not ISettingControlViewModel, the title stays as it is.
        /// </summary>
        private void LanguageChanged(object sender, Config.LanguageType e)
        {
            if (CurrentView?.DataContext is not ISettingControlViewModel viewModel) return;
            Title = viewModel.GetTitle();
        }

        /// <summary>
        /// 为当前页面提供View的依赖项注入，View中使用InjectViewModel特性注入ViewModel
        /// </summary>
        /// <typeparam name="T">View 需要继承UserControl</typeparam>
        /// <param name="type"></param>
        protected void AddControlViewKeyedScoped<T>(Brireria.UI.Common.Component.MonitorHomeSettingDetailsViewType type) where T : UserControl
        {
            var viewType = typeof(T);
            // TryAdd keeps the first type registered for a key and ignores a repeated key.
            // AddScoped adds another registration even when T was added before; repeats of the
            // same T resolve to the same type.
            _viewTypeDict.TryAdd(type, viewType);
            _services.AddScoped<T>();

            // Inherited attributes are searched too, and only the first match is used. A view
            // without the attribute gets no view model here, and InjectViewModelToView leaves its
            // DataContext untouched.
            var vmAttribute = viewType.GetCustomAttributes(typeof(InjectViewModelAttribute), true).FirstOrDefault() as InjectViewModelAttribute;
            if (vmAttribute != null)
            {
                _viewModelTypeDict.TryAdd(viewType.ToString(), vmAttribute.ViewModelType);
                _services.AddScoped(vmAttribute.ViewModelType);
            }
        }

        public void OnNavigatedTo(Dictionary<string, object> parameter = null)
        {
            EnsureLanguageSubscription();
            // Without a ViewType entry the call returns after subscribing and leaves CurrentView
            // as it was.
            if (parameter == null || !parameter.ContainsKey("ViewType")) return;
            var viewType = parameter["ViewType"];
            // The value must be boxed as exactly MonitorHomeSettingDetailsViewType. An int with
            // the same value fails the type check, as does a key that was never registered, and
            // nothing is shown.
            if (viewType.GetType() == typeof(MonitorHomeSettingDetailsViewType) && _viewTypeDict.TryGetValue((MonitorHomeSettingDetailsViewType)viewType, out var viewTemp))
            {
                var view = _serviceProvider.GetService(viewTemp) as UserControl;
                InjectViewModelToView(view, parameter);
            }
        }

        private void InjectViewModelToView(UserControl? userControl, Dictionary<string, object>? parameter = null)
        {
            // CurrentView is set before any view model work, so the page shows even when no view
            // model type is recorded for it. A null view clears the page.
            CurrentView = userControl;
            if (userControl == null) return;
            if (_viewModelTypeDict.TryGetValue(userControl.GetType().ToString(), out var viewModelType))
            {
                var viewModelService = _serviceProvider.GetService(viewModelType);
                if (viewModelService != null)
                {
                    // A view that implements ISettingDetailControlView may take the parameters and
                    // bind its own view model. The resolved instance becomes the DataContext only
                    // when the view is not such a view or its AttachViewModel returns false.
                    if (userControl as ISettingDetailControlView is not { } settingView || !settingView.AttachViewModel(parameter))
                    {
                        userControl.DataContext = viewModelService;
                    }
                }

                // The check runs on whatever DataContext the view ends up with, so a view model
                // the view attached itself is wired up as well.
                if (userControl.DataContext is ISettingControlViewModel viewModel)
                {
                    AttachedViewMdoel(viewModel, parameter);
                }
            }
        }



        private void AttachedViewMdoel(ISettingControlViewModel vm, Dictionary<string, object>? parameter)
        {
            Title = vm.GetTitle();
            // The callback is installed before OnAttached, so a child that reports button
            // visibility while it attaches already reaches OnUpdateParentHandle.
            vm.SetOnUpdateParentHandle(OnUpdateParentHandle);
            vm.OnAttached(this.SelectedTreeItemModel, parameter);
        }

        /// <summary>
        /// A null field means "leave unchanged". For example, IsShowApplyBtn false with
        /// IsShowReadBackBtn null hides Apply and keeps Read Back as it was.
        /// </summary>
        private void OnUpdateParentHandle(MonitorHomeSettingUpdateInfo obj)
        {
            if (obj.IsShowApplyBtn.HasValue)
                this.IsShowApplyBtn = obj.IsShowApplyBtn.Value;
            if (obj.IsShowReadBackBtn.HasValue)
                this.IsShowReadBackBtn = obj.IsShowReadBackBtn.Value;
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

        public void OnNavigatedAway()
        {
            RemoveLanguageSubscription();
            // After CurrentView is cleared, a later LanguageChanged finds no view, and that
            // includes the immediate call in EnsureLanguageSubscription on the next navigation.
            // Title then keeps its value until the new child is attached.
            CurrentView = null;
        }

        public override void OnUnLoad()
        {
            RemoveLanguageSubscription();
            base.OnUnLoad();
        }

        private void EnsureLanguageSubscription()
        {
            // Detaching first means that calling this on every navigation leaves one handler
            // attached, not one per visit.
            if (_languageSubscribed)
            {
                Config.CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            }

            Config.CommonAppConfig.AppLanguageChanged += LanguageChanged;
            _languageSubscribed = true;
            // Runs the handler once right away, so the title follows the current language without
            // waiting for a change event.
            LanguageChanged(this, Config.CommonAppConfig.AppCurrentLanguage);
        }

        private void RemoveLanguageSubscription()
        {
            if (!_languageSubscribed)
            {
                return;
            }

            Config.CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            _languageSubscribed = false;
        }

        private ICommand? _backCommand;
        /// <summary>
        /// Each command is created on first read and cached. Its can-execute delegate always
        /// returns true.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand<object>(OnBackAction, arg => { return true; }));

        private ICommand? _readBackCommand;
        public ICommand ReadBackCommand => _readBackCommand ?? (_readBackCommand = new DelegateCommand<object>(OnReadBackAction, arg => { return true; }));

        private ICommand? _applyCommand;
        public ICommand ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand<object>(OnApplyAction, arg => { return true; }));

        private void OnBackAction(object obj)
        {
            // Does nothing when the home settings router is null.
            RouterManager.Instance.MonitorHomeSettingRouter?.GoBack();
        }

        /// <summary>
        /// async void: the loading flag is reset whether or not the await throws.
        /// </summary>
        private async void OnReadBackAction(object obj)
        {
            IsReadLoading = true;
            try
            {
                // Only children that derive from AbsSettingControlViewModel can read back. Any
                // other DataContext leaves the command doing nothing beyond toggling the loading
                // flag.
                if(CurrentView?.DataContext is AbsSettingControlViewModel viewModel)
                {
                    // The success popup appears only on a true result; false shows nothing here.
                    // Title is inserted into the localized message through string.Format.
                    if(await viewModel.OnReadBack())
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, string.Format(ResourceDictionaryManager.GetResource("Common_ReadBackSuccess"), Title));
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("OnReadBackAction", ex);
            }
            finally
            {
                IsReadLoading = false;
            }
        }

        private async void OnApplyAction(object obj)
        {
            IsApplyLoading = true;
            try
            {
                if (CurrentView?.DataContext is AbsSettingControlViewModel viewModel)
                {
                    // Same flow as read-back: a popup on true, nothing on false, the exception
                    // logged and swallowed, and IsApplyLoading cleared in finally.
                    if (await viewModel.OnApply())
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), Title));
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("OnApplyAction", ex);
            }
            finally
            {
                IsApplyLoading = false;
            }
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel treeItemModel)
        {
            // Only device nodes are forwarded; selecting any other node leaves the page and its
            // title untouched. The title is refreshed from the child before the child is told
            // about the new device.
            if (treeItemModel is TreeDeviceItemModel deviceItemModel)
            {
                if (CurrentView?.DataContext is AbsSettingControlViewModel viewModel)
                {
                    Title = viewModel.GetTitle();
                    viewModel.OnTreeItemModelChanged(deviceItemModel);
                }
            }
        }
    }
}
