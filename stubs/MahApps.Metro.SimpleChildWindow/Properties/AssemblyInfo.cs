// Stands in for MahApps.Metro.SimpleChildWindow's assembly attributes: its theme dictionary.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
