using System.Windows;

// Default control styles live in Themes/Generic.xaml of this assembly (UI.Common).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
