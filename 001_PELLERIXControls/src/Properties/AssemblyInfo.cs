using System.Windows;

// Generic.xaml in this assembly holds the default styles of the controls that set DefaultStyleKey.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
