/*
 * Collects a password, a new key and an old key, and sends an encryption mode change to the
 * terminal through the JT repository. Every edit of a password box or of the Level selection goes
 * through validateSetBtn, which asks validate for a verdict and enables or disables Confirm.
 * validate picks the required fields from the pair of current mode (LevelBack) and target mode
 * (Level). Each field checker also repaints its box and its error marker. Confirm packs all three
 * texts and the target mode into an Encryption model, and the callback's result is shown in the
 * shared ResultBox.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Control.JTTraffic;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Toolsmenu.ViewModel;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// Encryption.xaml 的交互逻辑
    /// </summary>
    public partial class Encryption
    {
        private SysLogSettingViewModel currentViewModel;
        /// <summary>
        /// Every call on the repository goes through ?., so when it is null Confirm sends nothing
        /// and shows no result.
        /// </summary>
        private readonly IJTRepository jtRepository;

        public Encryption(DeviceModel deviceModel = null)
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
            jtRepository = new DeviceControlRepositories(deviceModel).JTRepository;
            // Modes as JTRepository.GetEncryption reports them (0 none, then 1 and 2); LevelBack is the
            // terminal's current mode, Level the one to set.
            LevelBack.ItemsSource = Level.ItemsSource = new[] { "0", "1", "2" };
            LevelBack.SelectedIndex = Level.SelectedIndex = 0;
            // The confirm button starts disabled and is enabled only after a text or level change passes
            // validate().
            ConfirmButton.IsEnabled = false;
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// All three texts are sent whatever the modes are; validate only decides which of them
        /// must be filled in before Confirm can be pressed.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            var encryption = new global::Brireria.Core.Device.Model.JTTraffic.Encryption
            {
                // Level holds plain strings, so SelectedValue is the item itself: selecting "2"
                // gives Encry = 2.
                Encry = byte.Parse((string)Level.SelectedValue),
                Password = PasswordImageBoxPWD2.Password,
                PasswordKey = PasswordImageBoxPWD.Password,
                OldPasswordKey = PasswordImageBoxPWDold.Password
            };
            jtRepository?.SetEncryption(encryption, result =>
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(result.IsSuccess ? "Debug_SetSuccessTip" : "Debug_SetFailedTip"), result.IsSuccess ? ResultType.Success : ResultType.Error);
            });
        }

        /// <summary>
        /// Only a left-button press on the border starts DragMove, so other buttons do not move the
        /// window.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void PasswordImageBoxPWDold_TextChanged(object sender, TextChangedEventArgs e)
        {
            validateSetBtn();
        }

        private void PasswordImageBoxPWD_TextChanged(object sender, TextChangedEventArgs e)
        {
            validateSetBtn();
        }

        private void Level_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            validateSetBtn();
        }

        private void PasswordImageBoxPWD2_TextChanged(object sender, TextChangedEventArgs e)
        {
            validateSetBtn();
        }

        /// <summary>
        /// All four change handlers call this method. The null checks let it run without effect
        /// while ConfirmButton is not yet set.
        /// </summary>
        private void validateSetBtn()
        {
            if (validate())
            {
                if (ConfirmButton != null)
                {
                    ConfirmButton.IsEnabled = true;
                }
            }
            else
            {
                if (ConfirmButton != null)
                {
                    ConfirmButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Required fields by mode pair: current 0 and target 0 need only the password; current 0
        /// and target 1 or 2 add the new key; current 1 or 2 and target 0 add the old key; any
        /// other pair, such as 1 to 2, needs all three. A selection other than "0", including none,
        /// counts as a set mode, and a missing LevelBack or Level control gives false.
        /// </summary>
        private bool validate()
        {
            bool isValid = true;
            if (LevelBack != null && Level != null)
            {
                if (object.Equals(LevelBack.SelectedValue, "0") && object.Equals(Level.SelectedValue, "0"))
                {
                    isValid = validatePWD();
                }
                else
                {
                    if (object.Equals(LevelBack.SelectedValue, "0") && !object.Equals(Level.SelectedValue, "0"))
                    {
                        // Each checker's result goes into its own variable instead of one &&
                        // chain, so every field repaints its error state even after an earlier one
                        // fails.
                        bool isPasswordValid = validatePWD();
                        bool isKeyValid = validateKey();
                        isValid = (isPasswordValid && isKeyValid);
                    }
                    else
                    {
                        if (!object.Equals(LevelBack.SelectedValue, "0") && object.Equals(Level.SelectedValue, "0"))
                        {
                            bool isPasswordValid = validatePWD();
                            bool isOldKeyValid = validateOldKey();
                            isValid = (isPasswordValid && isOldKeyValid);
                        }
                        else
                        {
                            bool isPasswordValid = validatePWD();
                            bool isKeyValid = validateKey();
                            bool isOldKeyValid = validateOldKey();
                            isValid = (isPasswordValid && isKeyValid && isOldKeyValid);
                        }
                    }
                }
            }
            else
            {
                isValid = false;
            }
            // Logged at debug level on every call, that is once per keystroke or selection change.
            NLogHelper.LogDebug("Encryption validate: " + isValid.ToString());
            return isValid;
        }


        /// <summary>
        /// The password is required in every mode. A non-empty box is first painted as valid and
        /// only then tested against the pattern, which paints it red again on a mismatch.
        /// </summary>
        private bool validatePWD()
        {
            if (PasswordImageBoxPWD2 == null)
            {
                PasswordImageBoxPWD2Error.Visibility = Visibility.Visible;
                return false;
            }
            if (!string.IsNullOrEmpty(PasswordImageBoxPWD2.Password) && PasswordImageBoxPWD2.Password.Length > 0)
            {
                PasswordImageBoxPWD2.BorderThickness = new System.Windows.Thickness(0);
                PasswordImageBoxPWD2.BorderBrush = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("DefaultForeground");
                PasswordImageBoxPWD2Error.Visibility = Visibility.Collapsed;
            }
            else
            {
                PasswordImageBoxPWD2.BorderThickness = new System.Windows.Thickness(1);
                PasswordImageBoxPWD2.BorderBrush = Brushes.Red;
                PasswordImageBoxPWD2Error.Visibility = Visibility.Visible;
                return false;
            }

            // Allows only letters, digits and the symbols ~!@#$%^&*-_+=, at least one character,
            // with a one-second match timeout: "abc_123" passes, "abc 123" fails on the space.
            if (!new Regex("^[a-zA-Z0-9~!@#$%^&*\\-_+=]+$", RegexOptions.None, TimeSpan.FromSeconds(1)).IsTryMatch(PasswordImageBoxPWD2.Password))
            {
                PasswordImageBoxPWD2.BorderThickness = new System.Windows.Thickness(1);
                PasswordImageBoxPWD2.BorderBrush = Brushes.Red;
                PasswordImageBoxPWD2Error.Visibility = Visibility.Visible;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The new key must be exactly 8 characters of any kind: "12345678" passes, "1234567" and
        /// "123456789" fail.
        /// </summary>
        private bool validateKey()
        {
            if (PasswordImageBoxPWD == null)
            {
                PasswordImageBoxPWDError.Visibility = Visibility.Visible;
                return false;
            }
            if(!string.IsNullOrEmpty(PasswordImageBoxPWD.Password) && PasswordImageBoxPWD.Password.Length == 8) 
            {
                PasswordImageBoxPWD.BorderThickness = new System.Windows.Thickness(0);
                PasswordImageBoxPWD.BorderBrush = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("DefaultForeground");
                PasswordImageBoxPWDError.Visibility = Visibility.Collapsed;
                return true;
            }
            PasswordImageBoxPWD.BorderThickness = new System.Windows.Thickness(1);
            PasswordImageBoxPWD.BorderBrush = Brushes.Red;
            PasswordImageBoxPWDError.Visibility = Visibility.Visible;
            return false;
        }

        /// <summary>
        /// Applies the same 8-character rule as validateKey to the old key box and its own error
        /// marker.
        /// </summary>
        private bool validateOldKey()
        {
            if (PasswordImageBoxPWDold == null)
            {
                PasswordImageBoxPWDoldError.Visibility = Visibility.Visible;
                return false;
            }
            if (!string.IsNullOrEmpty(PasswordImageBoxPWDold.Password) && PasswordImageBoxPWDold.Password.Length == 8)
            {
                PasswordImageBoxPWDold.BorderThickness = new Thickness(0);
                PasswordImageBoxPWDold.BorderBrush = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("DefaultForeground");
                PasswordImageBoxPWDoldError.Visibility = Visibility.Collapsed;
                return true;
            }
            PasswordImageBoxPWDold.BorderThickness = new Thickness(1);
            PasswordImageBoxPWDold.BorderBrush = Brushes.Red;
            PasswordImageBoxPWDoldError.Visibility = Visibility.Visible;
            return false;
        }
    }
}
