using System.Windows;

// The default styles of KeyboardCrop, KeyboardIllumination and ImageCanvas are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
