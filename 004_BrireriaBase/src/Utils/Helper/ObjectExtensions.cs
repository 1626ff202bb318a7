namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Null-safe helpers on any object.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// The result of <paramref name="func"/> on the object, or the default when the object is null.
    /// </summary>
    public static TResult? With<T, TResult>(this T? obj, Func<T, TResult?> func) where T : class
    {
        return obj == null ? default : func(obj);
    }
}
