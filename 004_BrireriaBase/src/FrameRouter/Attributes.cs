using System;

namespace Brireria.Base.FrameRouter.Attributes
{
    /// <summary>
    /// The view model the router creates and sets as DataContext when it creates the page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class InjectViewModelAttribute : Attribute
    {
        public InjectViewModelAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }

    /// <summary>
    /// The page is shown only when the given IPageAuthAction grants access.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class RequiresAuthAttribute : Attribute
    {
        public RequiresAuthAttribute(Type authActionType)
        {
            AuthActionType = authActionType;
        }

        public Type AuthActionType { get; }
    }

    /// <summary>
    /// Grants access to a page marked with RequiresAuth.
    /// </summary>
    public interface IPageAuthAction
    {
        /// <summary>True when access is already granted.</summary>
        bool IsAuthorized();

        /// <summary>Asks the user for access; true when granted.</summary>
        bool RequestAuthorization();
    }
}
