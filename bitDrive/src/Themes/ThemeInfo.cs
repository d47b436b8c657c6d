using System.Windows;

// The theme dictionary of the controls is Themes/Generic.xaml in this assembly; there are no
// theme-specific dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
