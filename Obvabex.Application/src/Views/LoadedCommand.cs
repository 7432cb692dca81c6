/*
 * Attached Command and CommandParameter properties. Setting Command hooks the element's Loaded
 * event, and on each Loaded the handler reads both properties and runs the command if it can
 * execute.
 */
using System.Windows;
using System.Windows.Input;

namespace Obvabex.Application.Views;

/// <summary>
/// Attached property that runs a view model command when its element has loaded (the views call
/// their view models' DataLoading and AppLoaded commands this way).
/// </summary>
public static class LoadedCommand
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(LoadedCommand), new PropertyMetadata(null, OnCommandChanged));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
        "CommandParameter", typeof(object), typeof(LoadedCommand), new PropertyMetadata(null));

    public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

    public static object GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);

    public static void SetCommandParameter(DependencyObject obj, object value) => obj.SetValue(CommandParameterProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element)
        {
            // Removing before adding keeps a single handler when Command is set more than once.
            element.Loaded -= OnLoaded;
            element.Loaded += OnLoaded;
        }
    }

    /// <summary>
    /// Values are read when Loaded fires, so the latest Command and parameter are used; a null
    /// command does nothing. Loaded can fire again when an element re-enters the visual tree, which
    /// runs the command again.
    /// </summary>
    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        var command = GetCommand(element);
        var parameter = GetCommandParameter(element);
        if (command != null && command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
    }
}
