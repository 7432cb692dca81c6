/*
 * Contract for a window that hosts a ShellTabControl and a MainViewModel, can be shown and
 * activated, and reports its title-bar height.
 */
using MahApps.Metro.Controls;
using Obvabex.Application.Controls.Tabs;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Models;

public interface ITabWindow
{
    ShellTabControl TabsHost { get; }
    MainViewModel ViewModel { get; }
    bool Activate();
    void Show();
    int TitleBarHeight { get; }
}
