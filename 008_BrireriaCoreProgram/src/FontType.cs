/// <summary>
/// Three font kinds: Default, System and Custom.
/// </summary>
public enum FontType
{
    Default,
    System,
    Custom
}
