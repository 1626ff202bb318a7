/*
 * Backs a page where the user enters a new static IPv4 address and the password for the device
 * picked in a tree, sends the setting and waits for the device's answer. Edits to IPAddress start
 * a debounced check that only toggles the confirm button. The format and host-range check runs on
 * confirm and when the local network changes. The confirm flow pings the target, asks
 * MacDeviceService to send the request, then races a 15-second delay against the
 * "StaticIPSettingResult" message, whose failures go to the IP error area, the password error area
 * or a 60-second lock countdown. OnLoaded subscribes to messages and OnUnLoad drops them and
 * cancels pending tokens and timers.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Input;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Config;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Device.ViewModel
{
	/// <summary>
	/// 设备静态IP设置确认页面ViewModel
	/// </summary>
	public class IPAddressConfirmViewModel : UiDeviceSelectedViewModel
	{
		private static readonly Regex IpRegex = new Regex(
			@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$",
			RegexOptions.Compiled,
			TimeSpan.FromSeconds(1));

		/// <summary>
		/// Quiet time after the last change to IPAddress. Each new value cancels the previous wait,
		/// so only a value left unchanged for 150 ms reaches ValidateIPAddressNull.
		/// </summary>
		private const int InputValidateDebounceMs = 150;

		/// <summary>
		/// Replaced on every IPAddress change and cancelled, disposed and nulled in OnUnLoad.
		/// </summary>
		private CancellationTokenSource _inputValidateCts;

		// 字段定义
		private string _deviceName;
		private string _deviceSN;
		private string _titleText;
		private string _noticeText = string.Empty;
		private string _ipAddress;
		private string _localPcIp = string.Empty;
		private string _mask;
		private string _gateway;
		private string _availableIpRangeText = string.Empty;
		private string _password = string.Empty;
		private string _errorMessage;
		private Visibility _errorVisibility = Visibility.Collapsed;
		/// <summary>
		/// Besides driving the button, this is checked at the start of OnConfirm. The command's
		/// can-execute always returns true, so this flag is the only gate against a second submit.
		/// </summary>
		private bool _isConfirmEnabled;

		// 错误资源 Key（用于语言切换时重新取本地化字符串）
		private string _errorMessageResourceKey;
		/// <summary>
		/// Resource key of the text in the password area: "Device_PasswordError", or the
		/// lock-countdown format key while a lock runs.
		/// </summary>
		private string _passwordErrorResourceKey;

		// 密码错误提示（后端直接返回的错误，不依赖前端 PasswordBox）
		private string _passwordErrorMessage = string.Empty;
		private Visibility _passwordErrorVisibility = Visibility.Collapsed;

		// 密码锁（errorCode=0x0A）倒计时状态
		private const int PasswordLockSeconds = 60;
		/// <summary>
		/// Seconds OnConfirm waits after sending before it treats the request as failed.
		/// </summary>
		private const int ConfirmTimeoutSeconds = 15;
		private DispatcherTimer _passwordLockTimer;
		/// <summary>
		/// Nonzero only during a lock countdown. It tells OnLanguageChanged to treat the password
		/// text as a format that takes this count.
		/// </summary>
		private int _passwordLockRemainingSeconds;
		private bool _isLoading;
		/// <summary>
		/// Set to false just before a request is sent and to true by OnSettingResultReceived. The
		/// timeout path reads it after its delay.
		/// </summary>
		private bool _isResultReceived;
		/// <summary>
		/// Non-null only while a sent request waits for its answer. StopConfirmTimeout cancels and
		/// releases it.
		/// </summary>
		private CancellationTokenSource _confirmTimeoutCts;

		#region 属性

		/// <summary>
		/// 设备名称
		/// </summary>
		public string DeviceName
		{
			get => _deviceName;
			set
			{
				if (SetProperty(ref _deviceName, value))
				{
					// The title embeds the device name, so it is rebuilt on every real change.
					UpdateTitleText();
				}
			}
		}

		/// <summary>
		/// 设备SN
		/// </summary>
		public string DeviceSN
		{
			get => _deviceSN;
			set => SetProperty(ref _deviceSN, value);
		}

		/// <summary>
		/// 标题文字
		/// </summary>
		public string TitleText
		{
			get => _titleText;
			set => SetProperty(ref _titleText, value);
		}

		/// <summary>
		/// 仅提示文案（不参与IP校验）
		/// </summary>
		public string NoticeText
		{
			get => _noticeText;
			set => SetProperty(ref _noticeText, value);
		}

		/// <summary>
		/// 当前IP地址（用户输入）
		/// </summary>
		public string IPAddress
		{
			get => _ipAddress;
			set
			{
				// SetProperty reports a change only for a different value, so assigning the same
				// text does not restart the debounce. The task is discarded because errors end
				// inside it.
				if (SetProperty(ref _ipAddress, value))
				{
					// 输入变化后进行防抖校验，避免每次键入都触发校验
					_ = DebouncedValidateIPAddressAsync(value);
				}
			}
		}

		/// <summary>
		/// 仅提示文案：本机当前IP
		/// </summary>
		public string LocalPcIp
		{
			get => _localPcIp;
			set => SetProperty(ref _localPcIp, value);
		}

		/// <summary>
		/// 仅提示文案：本机当前掩码
		/// </summary>
		public string Mask
		{
			get => _mask;
			set => SetProperty(ref _mask, value);
		}

		/// <summary>
		/// 仅提示文案：本机当前网关
		/// </summary>
		public string Gateway
		{
			get => _gateway;
			set => SetProperty(ref _gateway, value);
		}

		/// <summary>
		/// 可用地址范围提示文案（格式化后可直接展示）
		/// </summary>
		public string AvailableIpRangeText
		{
			get => _availableIpRangeText;
			set => SetProperty(ref _availableIpRangeText, value);
		}

		/// <summary>
		/// 设备密码（PasswordBox通过代码内置，不做数据绑定）
		/// </summary>
		public string Password
		{
			get => _password;
			set
			{
				// When RegexHelper finds any character outside printable ASCII (space through
				// '~'), the assignment is dropped and the previous password stays. Examples are a
				// tab or a Chinese character.
				if (RegexHelper.IsTryMatch(value, @"[^\u0020-\u007E]", RegexOptions.None))
					return;

				if (SetProperty(ref _password, value))
				{
					// 密码框文本变更后立即清除密码错误提示，避免编辑时残留提示
					ClearPasswordError();
					// The button needs both a complete IP and a non-empty password, so it is
					// re-evaluated against the current IP whenever the password changes.
					UpdateConfirmEnabled(IPAddress ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// 错误提示信息
		/// </summary>
		public string ErrorMessage
		{
			get => _errorMessage;
			set => SetProperty(ref _errorMessage, value);
		}

		/// <summary>
		/// 错误提示可见性
		/// </summary>
		public Visibility ErrorVisibility
		{
			get => _errorVisibility;
			set => SetProperty(ref _errorVisibility, value);
		}

		/// <summary>
		/// 密码错误提示信息（后端直接返回的错误，不依赖前端 PasswordBox）
		/// </summary>
		public string PasswordErrorMessage
		{
			get => _passwordErrorMessage;
			set => SetProperty(ref _passwordErrorMessage, value);
		}

		/// <summary>
		/// 密码错误提示可见性
		/// </summary>
		public Visibility PasswordErrorVisibility
		{
			get => _passwordErrorVisibility;
			set => SetProperty(ref _passwordErrorVisibility, value);
		}

		/// <summary>
		/// 确认按钮是否可用
		/// </summary>
		public bool IsConfirmEnabled
		{
			get => _isConfirmEnabled;
			set => SetProperty(ref _isConfirmEnabled, value);
		}

		/// <summary>
		/// 是否显示加载状态（点击确认到收到设备响应的等待期间）
		/// </summary>
		public bool IsLoading
		{
			get => _isLoading;
			set => SetProperty(ref _isLoading, value);
		}

		/// <summary>
		/// 确认按钮命令
		/// </summary>
		public ICommand ConfirmCommand { get; }

		#endregion

		#region 构造函数

		/// <summary>
		/// 默认构造函数
		/// </summary>
		public IPAddressConfirmViewModel() : base(false)
		{
			// Can-execute is always true. Enabling is done through IsConfirmEnabled and the guard
			// in OnConfirm.
			ConfirmCommand = new DelegateCommand<object>(OnConfirm, (arg) => true);
			RegisterLanguageChangedHandler(OnLanguageChanged);
			UpdateTitleText();
			// No network context is loaded here. SetDeviceContext or a tree selection supplies it
			// later.
			UpdateNoticeText();
		}

		/// <summary>
		/// 带参数的构造函数
		/// </summary>
		/// <param name="deviceName">设备名称</param>
		/// <param name="deviceSN">设备SN</param>
		/// <param name="currentIP">当前IP地址</param>
		public IPAddressConfirmViewModel(string deviceName, string deviceSN, string currentIP) : base(false)
		{
			// Assigning IPAddress already queues a debounced check. RefreshNetworkContext fills
			// the hint texts, and ValidateIPAddressNull sets the button at once. The password is
			// still empty at this point, so the button starts disabled.
			DeviceName = deviceName;
			DeviceSN = deviceSN;
			IPAddress = currentIP;
			ConfirmCommand = new DelegateCommand<object>(OnConfirm, (arg) => true);
			RegisterLanguageChangedHandler(OnLanguageChanged);
			UpdateTitleText();
			RefreshNetworkContext();
			ValidateIPAddressNull(IPAddress ?? string.Empty);
		}

		#endregion

		#region 消息订阅

		/// <summary>
		/// 订阅静态IP设置结果消息
		/// </summary>
		private void SubscribeSettingResult()
		{
			// Handlers are delivered synchronously, but each one still hops to the UI dispatcher
			// before touching bound properties.
			MessageCenter.Instance.Subscribe("StaticIPSettingResult", OnSettingResultReceived, false, DispatcherPriority.DataBind, MessageDispatchMode.Sync);
		}

		/// <summary>
		/// 取消订阅设置结果消息
		/// </summary>
		private void UnsubscribeSettingResult()
		{
			MessageCenter.Instance.Unsubscribe("StaticIPSettingResult", OnSettingResultReceived);
		}

		/// <summary>
		/// 订阅设备网络信息更新消息
		/// </summary>
		private void SubscribeDeviceNetworkInfo()
		{
			MessageCenter.Instance.Subscribe("DeviceOriginalNetworkInfoReceived", OnDeviceNetworkInfoReceived, false, DispatcherPriority.DataBind, MessageDispatchMode.Sync);
		}

		/// <summary>
		/// 取消订阅设备网络信息更新消息
		/// </summary>
		private void UnsubscribeDeviceNetworkInfo()
		{
			MessageCenter.Instance.Unsubscribe("DeviceOriginalNetworkInfoReceived", OnDeviceNetworkInfoReceived);
		}

		/// <summary>
		/// 订阅本机网卡配置变化消息。
		/// <para>
		/// 网口/IP 发生实际变化时会广播 LocalNetworkConfigChanged 消息，
		/// 此处重查匹配的本地配置并刷新提示文案；若 IP 输入框仍为完整 IPv4，再按当前网段重新校验，
		/// 避免用户仍显示旧网段蓝字。
		/// </para>
		/// </summary>
		private void SubscribeLocalNetworkConfigChanged()
		{
			MessageCenter.Instance.Subscribe("LocalNetworkConfigChanged", OnLocalNetworkConfigChanged, false, DispatcherPriority.DataBind, MessageDispatchMode.Sync);
		}

		/// <summary>
		/// 取消订阅本机网卡配置变化消息
		/// </summary>
		private void UnsubscribeLocalNetworkConfigChanged()
		{
			MessageCenter.Instance.Unsubscribe("LocalNetworkConfigChanged", OnLocalNetworkConfigChanged);
		}

		/// <summary>
		/// 处理本机网卡配置变化消息：切换到 UI 线程刷新 LocalPC / Gateway / Mask / AvailableIpRange 提示文案，
		/// 并在 IP 已是完整 IPv4 时用最新网段重新校验一次，避免旧蓝字残留。
		/// </summary>
		private void OnLocalNetworkConfigChanged(object sender, MessageEventArgs e)
		{
			// Only input with four non-blank parts is revalidated against the new subnet. Partial
			// text like "192.168." does not get an unavailable error while the user is still
			// typing.
			TaskAsyncHelper.ToUiDispatcher(() =>
			{
				RefreshNetworkContext();
				string ip = IPAddress ?? string.Empty;
				if (IsCompleteIPv4Input(ip))
				{
					_ = ValidateIPAddressAsync(ip);
				}
			});
		}

		/// <summary>
		/// 处理设备网络信息更新消息（仅刷新当前选中设备）
		/// </summary>
		private void OnDeviceNetworkInfoReceived(object sender, MessageEventArgs e)
		{
			// Without a selected device there is nothing to match, so the message is ignored.
			if (e.Data == null || string.IsNullOrWhiteSpace(DeviceSN))
				return;

			var dataType = e.Data.GetType();
			// The payload type is not fixed, so SN is read by reflection. A missing property gives
			// null, and the ordinal comparison means the SN must match exactly.
			var snValue = dataType.GetProperty("SN")?.GetValue(e.Data)?.ToString();
			if (!string.Equals(snValue, DeviceSN, StringComparison.Ordinal))
				return;

			TaskAsyncHelper.ToUiDispatcher(RefreshNetworkContext);
		}

		/// <summary>
		/// 处理设置结果消息
		/// </summary>
		private void OnSettingResultReceived(object sender, MessageEventArgs e)
		{
			TaskAsyncHelper.ToUiDispatcher(() =>
			{
				if (e.Data == null) return;

				object result = e.Data;
				Type resultType = result.GetType();
				// Fields are read by reflection. A missing Success property yields null, which
				// takes the failure branch below.
				string sn = resultType.GetProperty("SN")?.GetValue(result)?.ToString();
				bool? success = (bool?)resultType.GetProperty("Success")?.GetValue(result);

				// 只处理当前设备的结果
				if (sn == DeviceSN)
				{
					// The flag and the cancellation together end the waiting OnConfirm. Its delay
					// throws OperationCanceledException, which it swallows, so no timeout error
					// follows a real answer.
					_isResultReceived = true;
					StopConfirmTimeout();
					IsLoading = false;

					if (success == true)
					{
						NLogHelper.LogInfo(LogModuleType.Device, $"设备 {sn} 静态IP设置成功");
						ShowInfo(ResourceDictionaryManager.GetResource("Control_SetSuccessTip"));
					}
					else
					{
						string message = resultType.GetProperty("Message")?.GetValue(result)?.ToString();
						// An ErrorCode that is missing or not an int becomes 0, which falls
						// through to the generic failure text.
						int errorCode = (resultType.GetProperty("ErrorCode")?.GetValue(result) is int code) ? code : 0;
						NLogHelper.LogWarn(LogModuleType.Device, $"设备 {sn} 静态IP设置失败: {message}, errorCode=0x{errorCode:X4}");

						// errorCode=0x0A：密码错误次数过多，需等待 60 秒
						if (errorCode == 0x0A)
						{
							// The lock disables confirm and shows a per-second countdown until it
							// ends.
							StartPasswordLockTimer(PasswordLockSeconds);
						}
						else if (errorCode == 0x0C)
						{
							// A wrong password shows in the password area, and ShowPasswordError
							// leaves confirm enabled so the user can retype and retry.
							ShowPasswordError("Device_PasswordError");
						}
						else
						{
							// Any other code, including 0, shows in the IP error area.
							ShowError("Debug_SetFailedTip");
						}
					}
				}
			});
		}

		#endregion

		#region 辅助方法

		/// <summary>
		/// 显示IP输入框错误提示（只影响IP错误区）
		/// </summary>
		private void ShowError(string resourceKey)
		{
			// The IP and password error areas are exclusive: showing one hides the other. Confirm
			// is re-enabled so the user can retry.
			ClearPasswordError();
			_errorMessageResourceKey = resourceKey;
			ErrorMessage = ResourceDictionaryManager.GetResource(resourceKey);
			ErrorVisibility = Visibility.Visible;
			IsConfirmEnabled = true;
		}

		/// <summary>
		/// 显示密码框专属错误提示（只影响密码错误区）
		/// </summary>
		private void ShowPasswordError(string resourceKey)
		{
			// Clearing the IP key keeps a language switch from reviving the hidden IP error.
			_errorMessageResourceKey = null;
			ErrorVisibility = Visibility.Collapsed;

			_passwordErrorResourceKey = resourceKey;
			// A zero count makes OnLanguageChanged fetch this text plainly instead of formatting a
			// countdown into it.
			_passwordLockRemainingSeconds = 0;
			PasswordErrorMessage = ResourceDictionaryManager.GetResource(resourceKey);
			PasswordErrorVisibility = Visibility.Visible;
			IsConfirmEnabled = true;
		}

		/// <summary>
		/// 清除密码错误提示
		/// </summary>
		private void ClearPasswordError()
		{
			// Dropping the key and count keeps OnLanguageChanged from restoring a message the user
			// has already cleared.
			_passwordErrorResourceKey = null;
			_passwordLockRemainingSeconds = 0;
			PasswordErrorMessage = string.Empty;
			PasswordErrorVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// 清空IP输入区错误状态
		/// </summary>
		private void ClearIpError()
		{
			_errorMessageResourceKey = null;
			ErrorMessage = string.Empty;
			ErrorVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Unlike ShowError, this leaves the password area and IsConfirmEnabled untouched, because
		/// validation can run while the user is still editing.
		/// </summary>
		private void SetIpValidationError(string resourceKey)
		{
			_errorMessageResourceKey = resourceKey;
			ErrorMessage = ResourceDictionaryManager.GetResource(resourceKey);
			ErrorVisibility = Visibility.Visible;
		}

		/// <summary>
		/// 语言切换回调
		/// </summary>
		private void OnLanguageChanged(object sender, LanguageType e)
		{
			UpdateTitleText();
			UpdateNoticeText();
			RefreshAvailableIpRangeText();
			// Only visible errors with a stored key are re-translated. Hidden ones get fresh text
			// when they are next shown.
			if (ErrorVisibility == Visibility.Visible && !string.IsNullOrEmpty(_errorMessageResourceKey))
				ErrorMessage = ResourceDictionaryManager.GetResource(_errorMessageResourceKey);
			if (PasswordErrorVisibility == Visibility.Visible && !string.IsNullOrEmpty(_passwordErrorResourceKey))
			{
				// During a lock the resource text is a format taking the remaining seconds, for
				// example 42 filled into the countdown sentence. Otherwise the text is used as is.
				PasswordErrorMessage = _passwordLockRemainingSeconds > 0
					? string.Format(ResourceDictionaryManager.GetResource(_passwordErrorResourceKey), _passwordLockRemainingSeconds)
					: ResourceDictionaryManager.GetResource(_passwordErrorResourceKey);
			}
		}

		/// <summary>
		/// 显示普通信息提示
		/// </summary>
		private void ShowInfo(string message)
		{
			ResultBox.Instance.ShowResult(message, ResultType.OK, 3, null, null);
			// After success the button stays off until an IP or password edit runs
			// UpdateConfirmEnabled again, so the same request is not resent by accident.
			IsConfirmEnabled = false;
		}

		/// <summary>
		/// 更新标题文字
		/// </summary>
		private void UpdateTitleText()
		{
			string titleFormat = ResourceDictionaryManager.GetResource("StaticIP_Confirm_Title");
			// The resource text is a format whose first placeholder takes the device name. Without
			// a name it is shown unformatted.
			TitleText = string.IsNullOrEmpty(DeviceName)
				? titleFormat
				: string.Format(titleFormat, DeviceName);
		}

		/// <summary>
		/// 供页面导航后刷新当前设备上下文（语言/网段/可用地址范围）
		/// </summary>
		public void SetDeviceContext(string deviceName, string deviceSN, string currentIP)
		{
			// Uses the same sequence as the parameterised constructor. Unlike a tree selection, it
			// does not clear the password, errors or running timers.
			DeviceName = deviceName;
			DeviceSN = deviceSN;
			IPAddress = currentIP;
			RefreshNetworkContext();
			ValidateIPAddressNull(IPAddress ?? string.Empty);
		}

		/// <summary>
		/// 页面输入框变化时同步刷新（用于空值保护与按钮状态）
		/// </summary>
		public void ValidateIPAddressNull(string ip)
		{
			// Only sets the button state. The format and range checks wait for
			// ValidateIPAddressAsync.
			UpdateConfirmEnabled(ip);
		}

		private void UpdateConfirmEnabled(string ip)
		{
			// "Complete" only means four non-blank dot-separated parts, so "a.b.c.d" plus a
			// password enables the button and the real check happens on confirm. Both branches
			// clear the IP error, so any edit hides an old one.
			if (string.IsNullOrWhiteSpace(ip) || !IsCompleteIPv4Input(ip) || string.IsNullOrWhiteSpace(Password))
			{
				IsConfirmEnabled = false;
				ClearIpError();
				return;
			}

			IsConfirmEnabled = true;
			ClearIpError();
		}

		/// <summary>
		/// 验证IP地址格式和可用范围
		/// </summary>
		/// <param name="ip">IP地址</param>
		/// <returns>验证结果</returns>
		public async Task<bool> ValidateIPAddressAsync(string ip)
		{
			NLogHelper.LogInfo(LogModuleType.Device, $"验证IP地址: {ip}");

			// This cheap filter runs before any background work. It sets the error but leaves the
			// button state unchanged.
			if (!IsPotentialIPv4Input(ip))
			{
				SetIpValidationError("StaticIP_Confirm_IPUnavailable");
				return false;
			}

			// IP格式验证
			bool isValidFormat = await Task.Run(() => IsValidIPFormat(ip));
			if (!isValidFormat)
			{
				IsConfirmEnabled = false;
				SetIpValidationError("StaticIP_Confirm_IPUnavailable");
				return false;
			}

			// The allowed host range is looked up per device SN by MacDeviceService.
			bool isInSameSubnet = await Task.Run(() => ValidateInAvailableIpRange(ip));
			if (!isInSameSubnet)
			{
				SetIpValidationError("StaticIP_Confirm_IPUnavailable");
				return false;
			}

			ClearIpError();

			return true;
		}

		/// <summary>
		/// 输入防抖校验：在用户停止输入后再执行 IP 校验
		/// </summary>
		private async Task DebouncedValidateIPAddressAsync(string ip)
		{
			// Cancelling makes the previous call's Task.Delay throw TaskCanceledException, which
			// that call swallows below.
			_inputValidateCts?.Cancel();
			_inputValidateCts?.Dispose();
			_inputValidateCts = new CancellationTokenSource();
			CancellationToken token = _inputValidateCts.Token;

			try
			{
				await Task.Delay(InputValidateDebounceMs, token);
				if (token.IsCancellationRequested)
					return;

				TaskAsyncHelper.ToUiDispatcher(() =>
				{
					if (token.IsCancellationRequested)
						return;

					// 若文本已变化则跳过旧请求
					if (!string.Equals(IPAddress, ip, StringComparison.Ordinal))
						return;

					ValidateIPAddressNull(ip);
				});
			}
			catch (TaskCanceledException)
			{
				// 输入继续变化，忽略本次旧请求
			}
		}

		/// <summary>
		/// 验证只是粗粒度过滤器：过滤明显不是 IPv4 的文本，避免继续触发格式/范围校验
		/// </summary>
		private bool IsPotentialIPv4Input(string ip)
		{
			if (string.IsNullOrWhiteSpace(ip))
				return false;

			// Examples: "192.168." splits into "192", "168" and "" and passes, "1.2.3.4.5" has
			// five parts and fails, "256" is out of range, and "12a" has a non-digit.
			string[] parts = ip.Split('.');
			if (parts.Length > 4)
				return false;

			foreach (string part in parts)
			{
				if (part.Length == 0)
					continue; // 允许用户正在输入中的分隔位，例如 "192."
				if (!part.All(char.IsDigit))
					return false;
				// A length limit of three digits comes before parsing, so "0255" is rejected even
				// though its value is 255.
				if (part.Length > 3)
					return false;
				if (!int.TryParse(part, out int value))
					return false;
				if (value < 0 || value > 255)
					return false;
			}

			return true;
		}

		private bool IsCompleteIPv4Input(string ip)
		{
			// Callers pass non-null text. For example "10.0.0." has an empty fourth part and
			// returns false.
			string[] parts = ip.Split('.');
			return parts.Length == 4 && parts.All(p => !string.IsNullOrWhiteSpace(p));
		}

		/// <summary>
		/// 验证IP地址格式
		/// </summary>
		private bool IsValidIPFormat(string ip)
		{
			if (string.IsNullOrWhiteSpace(ip))
				return false;

			try
			{
				// The regex runs before TryParse because TryParse alone also accepts shorter forms
				// such as "10.1". The AddressFamily check then keeps IPv6 text out.
				if (!IpRegex.IsMatch(ip))
					return false;

				// 尝试解析IP地址
				if (!System.Net.IPAddress.TryParse(ip, out System.Net.IPAddress addr))
					return false;

				// 只允许IPv4
				if (addr.AddressFamily != AddressFamily.InterNetwork)
					return false;

				return true;
			}
			catch (Exception ex)
			{
				// A regex timeout or any other exception is logged and treated as an invalid
				// format.
				NLogHelper.LogError("IP格式验证异常", ex);
				return false;
			}
		}

		/// <summary>
		/// 验证目标IP是否在该设备可用主机地址范围内
		/// </summary>
		private bool ValidateInAvailableIpRange(string ip)
		{
			return MacDeviceService.Instance.IsIpInAvailableHostRangeBySn(DeviceSN, ip);
		}

		/// <summary>
		/// 确认按钮点击处理
		/// </summary>
		private async void OnConfirm(object obj)
		{
			// The command is always executable, so this flag is the real guard against a second
			// submit.
			if (!IsConfirmEnabled) return;

			// 设置加载状态
			IsLoading = true;
			// The button is turned off for the whole request, which blocks double submits. Every
			// failure path below turns it back on, either directly or through ShowError.
			IsConfirmEnabled = false;
			ClearIpError();
			ClearPasswordError();

			// 验证IP地址
			if (!await ValidateIPAddressAsync(IPAddress))
			{
				// The button is restored for another try, and the IP error set by the validation
				// is kept visible.
				IsLoading = false;
				IsConfirmEnabled = true;
				ErrorVisibility = Visibility.Visible;
				return;
			}

			NLogHelper.LogInfo(LogModuleType.Device, $"开始设置静态IP: {IPAddress}，设备: {DeviceName} (SN: {DeviceSN})");

			// Resetting before sending keeps a true left over from an earlier attempt from
			// suppressing this attempt's timeout.
			_isResultReceived = false;

			// A ping reply means some host already answers at that address, so the request is
			// never sent. ShowError turns confirm back on.
			if (await MacDeviceService.PingIPAddress(IPAddress, 1000))
			{
				NLogHelper.LogWarn(LogModuleType.Device, $"IP已被占用: SN={DeviceSN}");
				ShowError("StaticIP_Confirm_IpOccupied");
				IsLoading = false;
				return;
			}

			// 发送静态IP设置请求
			if (!MacDeviceService.Instance.SetStaticIpBySn(DeviceSN, IPAddress, Password))
			{
				NLogHelper.LogWarn(LogModuleType.Device, $"发送静态IP设置请求失败: SN={DeviceSN}");
				ShowError("Control_SetFailedTip");
				IsLoading = false;
				return;
			}

			// Cancels any earlier attempt's pending timeout before starting a fresh one for this
			// request.
			StopConfirmTimeout();
			_confirmTimeoutCts = new CancellationTokenSource();

			try
			{
				// ConfigureAwait(true) resumes on the UI context, so the property writes after the
				// delay stay on the dispatcher thread.
				await Task.Delay(TimeSpan.FromSeconds(ConfirmTimeoutSeconds), _confirmTimeoutCts.Token)
					.ConfigureAwait(true);

				// The flag is a second guard alongside cancellation. Only an unanswered request
				// reaches the failure text.
				if (!_isResultReceived)
				{
					NLogHelper.LogWarn(LogModuleType.Device, $"设备 {DeviceSN} 静态IP设置超时");
					IsLoading = false;
					ShowError("Control_SetFailedTip");
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Can be called any number of times. Nulling the field prevents a second Dispose and tells
		/// OnConfirm there is no wait in progress.
		/// </summary>
		private void StopConfirmTimeout()
		{
			if (_confirmTimeoutCts == null)
				return;

			_confirmTimeoutCts.Cancel();
			_confirmTimeoutCts.Dispose();
			_confirmTimeoutCts = null;
		}

		#endregion

		#region 密码锁倒计时

		/// <summary>
		/// 停止密码锁倒计时
		/// </summary>
		private void StopPasswordLockTimer()
		{
			if (_passwordLockTimer == null)
				return;

			// After stopping, the timer is released, and a later lock builds a new one.
			_passwordLockTimer.Stop();
			_passwordLockTimer = null;
		}

		/// <summary>
		/// 启动密码锁倒计时（errorCode=0x0A 后触发，倒计时结束后自动恢复确认按钮）
		/// </summary>
		private void StartPasswordLockTimer(int waitingSeconds)
		{
			// A repeated lock code restarts the countdown from the full count instead of stacking
			// timers.
			StopPasswordLockTimer();
			_passwordLockRemainingSeconds = waitingSeconds;
			_errorMessageResourceKey = null;
			ErrorVisibility = Visibility.Collapsed;

			_passwordErrorResourceKey = "Device_ManyPasswordErrorNoCode";
			// For example, the count 60 is formatted into the text, and each tick rewrites it with
			// one less.
			PasswordErrorMessage = string.Format(ResourceDictionaryManager.GetResource(_passwordErrorResourceKey), _passwordLockRemainingSeconds);
			PasswordErrorVisibility = Visibility.Visible;

			IsConfirmEnabled = false;

			_passwordLockTimer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1)
			};
			// A DispatcherTimer ticks on the UI thread, so bound properties are updated directly.
			_passwordLockTimer.Tick += (_, _) =>
			{
				_passwordLockRemainingSeconds--;
				// At zero the lock is cleared, and the button comes back only if the current IP is
				// still complete and a password is present.
				if (_passwordLockRemainingSeconds <= 0)
				{
					StopPasswordLockTimer();
					ClearPasswordError();
					UpdateConfirmEnabled(IPAddress ?? string.Empty);
				}
				else
				{
					PasswordErrorMessage = string.Format(ResourceDictionaryManager.GetResource(_passwordErrorResourceKey), _passwordLockRemainingSeconds);
				}
			};
			_passwordLockTimer.Start();
		}

		#endregion

		#region 生命周期

		/// <summary>
		/// 页面加载时订阅消息
		/// </summary>
		public override void OnLoaded()
		{
			base.OnLoaded();
			// Each subscription here has a matching unsubscribe in OnUnLoad, so reloading the page
			// does not register handlers twice.
			SubscribeSettingResult();
			SubscribeDeviceNetworkInfo();
			SubscribeLocalNetworkConfigChanged();
		}

		/// <summary>
		/// 页面卸载时取消订阅
		/// </summary>
		public override void OnUnLoad()
		{
			base.OnUnLoad();
			// A pending debounce is cancelled so no validation runs after the page is gone.
			_inputValidateCts?.Cancel();
			_inputValidateCts?.Dispose();
			_inputValidateCts = null;
			StopConfirmTimeout();
			StopPasswordLockTimer();
			UnsubscribeSettingResult();
			UnsubscribeDeviceNetworkInfo();
			UnsubscribeLocalNetworkConfigChanged();
		}

		/// <summary>
		/// 树节点点击时更新设备信息
		/// </summary>
		protected override void OnTreeItemSelectChanged(TreeItemModel model)
		{
			// 静态IP仅设备节点有效
			if (model is not TreeDeviceItemModel deviceModel)
			{
				// Empty selections and non-device nodes are logged and leave the current device
				// state unchanged.
				string reason = model == null ? "IPAddressConfirmViewModel.OnTreeItemSelectChanged: 选中项为空，跳过更新" : $"IPAddressConfirmViewModel.OnTreeItemSelectChanged: 非设备节点({model.GetType().Name})，跳过更新";
				NLogHelper.LogInfo(LogModuleType.Device, reason);
				return;
			}

			DeviceName = deviceModel.Name;
			DeviceSN = deviceModel.SN;
			UpdateTitleText();

			// 设备切换后清空旧状态，避免新旧设备数据串扰
			StopPasswordLockTimer();
			// Timers are stopped before the inputs are cleared, so a late lock tick or timeout
			// cannot bring old-device messages back.
			StopConfirmTimeout();
			// Clearing IPAddress queues a debounced check. The empty password passes the character
			// filter and clears any password error.
			IPAddress = string.Empty;
			Password = string.Empty;
			IsLoading = false;
			ClearIpError();
			ClearPasswordError();

			// The hints are refreshed for the new SN before the button state is recomputed, which
			// with empty inputs disables it.
			RefreshNetworkContext();
			ValidateIPAddressNull(IPAddress ?? string.Empty);
		}

		/// <summary>
		/// 根据当前设备SN刷新“我的IP/掩码/网关”和“可用范围”
		/// </summary>
		private void RefreshNetworkContext()
		{
			// 按设备SN获取本机网络配置
			MacDeviceService.Instance.TryGetLocalNetworkConfigBySn(DeviceSN, out var localIP, out var mask, out var gateway);
			// The lookup's success flag is not checked. Outputs that are null become empty hint
			// strings.
			LocalPcIp = localIP?.ToString() ?? string.Empty;
			Mask = mask?.ToString() ?? string.Empty;
			Gateway = gateway?.ToString() ?? string.Empty;

			// 刷新可用范围
			RefreshAvailableIpRangeText();

			UpdateNoticeText();
		}

		/// <summary>
		/// 刷新 AvailableIpRangeText（可用范围地址段）
		/// </summary>
		private void RefreshAvailableIpRangeText()
		{
			// A range is shown only when the lookup succeeds and both ends are non-blank. The
			// first address fills placeholder 0 and the last fills placeholder 1.
			if (MacDeviceService.Instance.TryGetAvailableIpRangeBySn(DeviceSN, out string firstIp, out string lastIp) && 
				!string.IsNullOrWhiteSpace(firstIp) && !string.IsNullOrWhiteSpace(lastIp))
			{
				string rangeFormat = ResourceDictionaryManager.GetResource("StaticIP_Confirm_AvailableIpRange");
				AvailableIpRangeText = string.Format(rangeFormat, firstIp, lastIp);
			}
			else
			{
				AvailableIpRangeText = string.Empty;
			}
		}

		/// <summary>
		/// 根据“设备原IP是否为DHCP” + “本机配置是否静态”组合状态，刷新提示文案
		/// </summary>
		private void UpdateNoticeText()
		{
			// The device counts as DHCP only when the lookup succeeds and returns 1. Any other
			// value or a failed lookup gives the default notice.
			bool isDeviceOriginalDhcp = MacDeviceService.Instance.TryGetDeviceOriginalDhcpBySn(DeviceSN, out int deviceDhcp) && deviceDhcp == 1;
			// Short-circuits, so the local static-IP query runs only for a device that was on
			// DHCP.
			bool isLocalPcStatic = isDeviceOriginalDhcp && MacDeviceService.Instance.IsLocalPcStaticIpBySn(DeviceSN);

			// 设备原为DHCP且本机为静态IP时使用组合提示
			bool useCombinedStaticDhcpNotice = isDeviceOriginalDhcp && isLocalPcStatic;

			NoticeText = useCombinedStaticDhcpNotice
				? ResourceDictionaryManager.GetResource("StaticIP_Confirm_Notice_PcStaticDeviceDhcp")
				: ResourceDictionaryManager.GetResource("StaticIP_Confirm_Notice");
		}

		/// <summary>
		/// 用户在确认页点击“本地连接配置”按钮时打日志
		/// </summary>
		public void OnViewLocalConfigOpened()
		{
			// Logs only. No state changes here.
			NLogHelper.LogInfo(LogModuleType.Device, $"IPAddressConfirmViewModel: 用户查看本地配置 deviceName={DeviceName}, sn={DeviceSN}");
		}

		#endregion
	}
}
