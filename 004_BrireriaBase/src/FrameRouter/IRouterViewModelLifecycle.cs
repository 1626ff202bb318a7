using System.Collections.Generic;

namespace Brireria.Base.FrameRouter.ViewModel
{
    /// <summary>
    /// Calls the router makes on a page's view model.
    /// </summary>
    public interface IRouterViewModelLifecycle
    {
        /// <summary>The page was navigated to, with the caller's parameters.</summary>
        void OnNavigatedTo(Dictionary<string, object> parameter = null);

        /// <summary>The page became the visible one.</summary>
        void OnPageShow();

        /// <summary>Another page covers this one, which stays in the back stack.</summary>
        void OnPageHide();

        /// <summary>False keeps the router on this page.</summary>
        bool CanNavigatedAway();

        /// <summary>The page left the back stack.</summary>
        void OnNavigatedAway();
    }
}
