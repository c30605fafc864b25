// Stand-in for the Silverlight Toolkit's System.Windows.Controls.Layout.Toolkit assembly: the theme
// dictionary that holds the stand-in control's template.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
