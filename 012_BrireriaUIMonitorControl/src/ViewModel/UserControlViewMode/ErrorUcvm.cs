/*
 * Drives a loading and error overlay. SetWorking shows the refreshing image. SetSuccess hides the
 * image and error and reports true through OnCompleteAction. SetFail shows the error with the
 * static refresh image and reports false. RefreshCommand is always executable and calls
 * RetryAction, so the owner supplies the retry logic and then reports the outcome through
 * SetSuccess or SetFail.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class ErrorUcvm : LifecycleViewModelBase
    {
        private Visibility _imgaeVisible = Visibility.Collapsed;

        public Visibility ImgaeVisible
        {
            get { return _imgaeVisible; }
            set
            {
                SetProperty(ref _imgaeVisible, value);
            }
        }

        /// <summary>
        /// The refreshing image is set from the start but stays hidden, because ImgaeVisible begins
        /// Collapsed.
        /// </summary>
        private ImageSource _stateImage = ResourceDictionaryManager.GetResourceObj<ImageSource>("RefreshingImage");
        public ImageSource StateImage
        {
            get { return _stateImage; }
            set
            {
                SetProperty(ref _stateImage, value);
            }
        }
        private Visibility _errorVisible = Visibility.Collapsed;

        public Visibility ErrorVisible
        {
            get { return _errorVisible; }
            set
            {
                SetProperty(ref _errorVisible, value);
            }
        }


        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new DelegateCommand<object>(AgainCommand, (arg) =>
                {
                    return true;
                }));
            }
        }
        /// <summary>
        /// These are expression-bodied properties, so the resource dictionary is queried on every
        /// access.
        /// </summary>
        private ImageSource _refreshImage => ResourceDictionaryManager.GetResourceObj<ImageSource>("RefreshImage");
        private ImageSource _refreshingImage => ResourceDictionaryManager.GetResourceObj<ImageSource>("RefreshingImage");


        /// <summary>
        /// This is a public field that may stay null. It receives true on success and false on
        /// failure.
        /// </summary>
        public Action<bool> OnCompleteAction;

        public Action RetryAction { get; set; }


        /// <summary>
        /// ErrorVisible is not reset here, so an error shown by an earlier SetFail remains visible
        /// during a retry until SetSuccess runs.
        /// </summary>
        public void SetWorking()
        {
            StateImage = _refreshingImage;
            ImgaeVisible = Visibility.Visible;
        }
        public void SetSuccess()
        {
            ErrorVisible = Visibility.Collapsed;
            ImgaeVisible = Visibility.Collapsed;
            OnCompleteAction?.Invoke(true);
        }
        public void SetFail()
        {
            ErrorVisible = Visibility.Visible;

            StateImage = _refreshImage;
            ImgaeVisible = Visibility.Visible;
            OnCompleteAction?.Invoke(false);
        }


        /// <summary>
        /// When RetryAction is unset, executing the command does nothing.
        /// </summary>
        private void AgainCommand(object obj)
        {
            RetryAction?.Invoke();
        }
    }
}
