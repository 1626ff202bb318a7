namespace Brireria.Base.FrameRouter.Navigation
{
    /// <summary>
    /// How a route's page instance is reused.
    /// </summary>
    public enum RouterPageStartType
    {
        /// <summary>A new page for each navigation.</summary>
        Multiple,
        /// <summary>The page on top is reused when it is this route, else a new page.</summary>
        SingleTop,
        /// <summary>One page for the route; navigating to it removes the pages above it.</summary>
        Single
    }
}
