using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObvaBex.Desktop.Extensions;
using Obvabex.Application.Models;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Helpers;

/// <summary>
/// Keeps the open tab windows, follows which one was active last and moves tabs dragged out of
/// one window into another.
/// </summary>
public class MultipleWindowManager
{
    public static MultipleWindowManager Current { get; } = new MultipleWindowManager();

    private readonly List<ITabWindow> _openWindows = new();

    public IList<ITabWindow> OpenWindows => _openWindows;

    public ITabWindow LastActiveWindow { get; private set; }

    public void AddWindow(Window window)
    {
        if (window is not ITabWindow tabWindow)
        {
            return;
        }

        Add(tabWindow);
        window.Activated += (s, e) => Activate(tabWindow);
        // Dropped as soon as its closing is not cancelled, so the single-instance hook that
        // moves on closing already finds another window as the last active one.
        window.Closing += (s, e) =>
        {
            if (!e.Cancel)
            {
                Remove(tabWindow);
            }
        };
    }

    private void Add(ITabWindow window)
    {
        if (!_openWindows.Contains(window))
        {
            _openWindows.Add(window);
        }

        LastActiveWindow = window;
    }

    private void Activate(ITabWindow window)
    {
        LastActiveWindow = window;
    }

    private void Remove(ITabWindow window)
    {
        _openWindows.Remove(window);
        if (LastActiveWindow == window)
        {
            LastActiveWindow = _openWindows.LastOrDefault();
        }
    }

    /// <summary>
    /// Moves the tab into the window under the cursor, or into a new window when there is none.
    /// Returns false when nothing moved.
    /// </summary>
    public bool TryDragTabToWindow(Window source, Point cursorPosition, Point relativePosition, TabViewModelBase tab)
    {
        if (tab == null || tab is MainViewModel || source is not ITabWindow sourceWindow || sourceWindow.ViewModel == null)
        {
            return false;
        }

        var targetWindow = _openWindows.FirstOrDefault(w => w != sourceWindow && w is Window window
            && new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight).Contains(cursorPosition));

        if (targetWindow == null)
        {
            // A window holding only this tab besides Home is not split in two.
            if (sourceWindow.ViewModel.Tabs.Count < 3)
            {
                return false;
            }

            targetWindow = CreateWindow(new Point(cursorPosition.X - relativePosition.X, cursorPosition.Y - relativePosition.Y));
        }

        // RemoveTab also closes the old window once only Home is left.
        sourceWindow.ViewModel.RemoveTab(tab);
        targetWindow.ViewModel.Tabs.Add(tab);
        targetWindow.ViewModel.SelectedTab = tab;
        targetWindow.Activate();

        return true;
    }

    private static ITabWindow CreateWindow(Point position)
    {
        Window window = AppModelManager.IsWine()
            ? App.ServiceProvider.CreateInstance<MacWindow>()
            : App.ServiceProvider.CreateInstance<MainWindow>();
        window.DataContext = App.ServiceProvider.CreateInstance<MainViewModel>();
        window.Tag = position;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = position.X;
        window.Top = position.Y;
        window.Show();
        return (ITabWindow)window;
    }
}
