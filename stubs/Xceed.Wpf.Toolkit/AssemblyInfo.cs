// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): the XML namespace the project's XAML
// names, and the theme dictionary that holds the stand-in controls' templates.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
