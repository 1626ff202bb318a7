/*
 * Provides attached properties that let a PasswordBox's password be bound and filtered. Setting
 * Attach to true subscribes PasswordChanged, which strips characters the FilterType regex rejects
 * and copies the result into the attached Password property. While that copy happens IsUpdating is
 * true, so OnPasswordPropertyChanged does not write the value back into the box. In the other
 * direction, a bound Password value is pushed into the box, and under a filtered type a value
 * containing a rejected character makes the box show the old value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Common.Component.Controls
{
    public class PasswordBoxHelper
    {
        /// <summary>
        /// Bindable copy of the password; with no default given it starts as null.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxHelper),
            new PropertyMetadata(OnPasswordPropertyChanged));


        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordBoxHelper),new PropertyMetadata(false, AttachPropertyChanged));

        /// <summary>
        /// Private re-entrance flag, set only while PasswordChanged copies box text into Password.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        /// <summary>
        /// Filter selector compared against PasswordFilterType values cast to int; the numeric
        /// default is 1.
        /// </summary>
        public static readonly DependencyProperty FilterTypeProperty =
            DependencyProperty.RegisterAttached("FilterType", typeof(int), typeof(PasswordBoxHelper), new PropertyMetadata(1, FilterTypePropertyChanged));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static int GetFilterType(DependencyObject dp)
        {
            return (int)dp.GetValue(FilterTypeProperty);
        }

        public static void SetFilterType(DependencyObject dp, int value)
        {
            dp.SetValue(FilterTypeProperty, value);
        }

        /// <summary>
        ///  密码属性变化事件
        /// </summary>
        /// <param name="sender">密码框密码改变事件</param>
        /// <param name="e"></param>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The filter type is read from the same PasswordBox the property is attached to.
            PasswordBox passwordBox = sender as PasswordBox;
            int filterType = GetFilterType(passwordBox);
            switch (filterType)
            {
                case (int)PasswordFilterType.None:
                    // While IsUpdating is set the box already holds this text, and writing
                    // Password again would raise another PasswordChanged.
                    if (!GetIsUpdating(passwordBox))
                    {
                        passwordBox.Password = (string)e.NewValue;
                    }
                    break;
                case (int)PasswordFilterType.UserPasswordFilter:
                    if (e.NewValue != null)
                    {
                        // Each character is tested on its own; the first one regex.IsTryMatch
                        // rejects makes the box show the old value, and with Attach on, the
                        // PasswordChanged it raises copies that old value back into Password.
                        List<char> chars = e.NewValue.ToString().ToList();
                        foreach (char item in chars)
                        {
                            if (!regex.IsTryMatch(item.ToString()))
                            {
                                passwordBox.Password = (string)e.OldValue;
                                return;
                            }
                        }
                    }
                    if (!GetIsUpdating(passwordBox))
                    {
                        passwordBox.Password = (string)e.NewValue;
                    }
                    break;
                case (int)PasswordFilterType.NewUserPasswordFilter:
                    if (e.NewValue != null)
                    {
                        // Same check as above against newRegex, which allows only letters, digits
                        // and ~!@#$%^&*_-+=.
                        List<char> chars = e.NewValue.ToString().ToList();
                        foreach (char item in chars)
                        {
                            if (!newRegex.IsTryMatch(item.ToString()))
                            {
                                passwordBox.Password = (string)e.OldValue;
                                return;
                            }
                        }
                    }
                    if (!GetIsUpdating(passwordBox))
                    {
                        passwordBox.Password = (string)e.NewValue;
                    }
                    break;
                default:
                    if (!GetIsUpdating(passwordBox))
                    {
                        passwordBox.Password = (string)e.NewValue;
                    }
                    break;
            }

        }

        /// <summary>
        ///  密码框Attach属性变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void AttachPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Non-PasswordBox targets are ignored, and the handler is removed before it is added
            // so toggling Attach never subscribes twice.
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }
        /// <summary>
        /// 过滤属性发生改变事件
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void FilterTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetFilterType(d as PasswordBox, (int)e.NewValue);
        }
        /// <summary>
        /// 设置密码框密码类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Snapshots the characters first, because every Replace below rewrites Password and
            // raises PasswordChanged again.
            PasswordBox passwordBox = sender as PasswordBox;
            SetIsUpdating(passwordBox, true);
            List<char> chars = passwordBox.Password.ToList();
            int filterType = GetFilterType(passwordBox);
            switch (filterType)
            {
                case (int)PasswordFilterType.UserPasswordFilter:
                    foreach (var item in chars)
                    {
                        // Each rejected character is removed everywhere it occurs: under this
                        // filter "a b" loses its space and becomes "ab", since space falls outside
                        // \x21-\x7e.
                        if (!regex.IsTryMatch(item.ToString()))
                        {
                            passwordBox.Password = passwordBox.Password.Replace(item.ToString(), string.Empty);
                        }

                    }
                    break;
                case (int)PasswordFilterType.NewUserPasswordFilter:
                    foreach (var item in chars)
                    {
                        // Under newRegex "a.b" becomes "ab", because the dot is not in its allowed
                        // set.
                        if (!newRegex.IsTryMatch(item.ToString()))
                        {
                            passwordBox.Password = passwordBox.Password.Replace(item.ToString(), string.Empty);
                        }

                    }
                    break;
                default:
                    break;
            }
            // Copies the filtered text into Password for bindings while IsUpdating stops it being
            // written back into the box.
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }

        /// <summary>
        /// 允许英文、数字及特殊字符 ~!@#$%^&amp;*_-+=
        /// </summary>
        private static System.Text.RegularExpressions.Regex newRegex = new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9~!@#$%^&*_\-+=]*$", RegexOptions.None, TimeSpan.FromSeconds(1));
        /// <summary>
        /// 允许英文、数字及可打印 ASCII 字符
        /// </summary>
        private static System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9\x21-\x7e]*$", RegexOptions.None, TimeSpan.FromSeconds(1));

    }
}
