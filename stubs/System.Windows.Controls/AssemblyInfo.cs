// Stand-in for the Silverlight SDK's System.Windows.Controls assembly: the theme dictionary that
// holds the stand-in controls' templates.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
