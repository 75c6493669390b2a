using System.Windows;

// Themes/Generic.xaml of this assembly holds the default styles of SplitButton and MenuButton.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
