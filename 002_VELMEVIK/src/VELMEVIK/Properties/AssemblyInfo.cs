using System.Runtime.CompilerServices;
using System.Windows;

// The default styles of KeyboardCrop, KeyboardIllumination and ImageCanvas are in
// Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The tests reach the library classes that are internal (ZipUtil, ...).
[assembly: InternalsVisibleTo("Tests")]
