/*
 * A Button that can veto a click and delays the real one. On click it awaits the optional
 * BeforeCommand, raises BeforeClick, and starts a 400 ms timer. When the timer ticks, it runs the
 * base click, which raises Click and executes the Command.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obvabex.Application.Helpers;

public class SuspendedButton : Button
{
    public static readonly DependencyProperty BeforeCommandProperty = DependencyProperty.Register(
        nameof(BeforeCommand), 
        typeof(Func<Task<bool>>), 
        typeof(SuspendedButton), 
        new PropertyMetadata(default(Func<Task<bool>>)));

    public Func<Task<bool>> BeforeCommand
    {
        get => (Func<Task<bool>>) GetValue(BeforeCommandProperty);
        set => SetValue(BeforeCommandProperty, value);
    }

    public static readonly RoutedEvent BeforeClickEvent = EventManager.RegisterRoutedEvent(
        nameof(BeforeClick),
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(SuspendedButton));

    public event RoutedEventHandler BeforeClick
    {
        add => AddHandler(BeforeClickEvent, value);
        remove => RemoveHandler(BeforeClickEvent, value);
    }

    private readonly DispatcherTimer _suspendTimer = new()
    {
        Interval = TimeSpan.FromMilliseconds(SuspendInterval)
    };

    private const int SuspendInterval = 400;
    
    protected override async void OnClick()
    {
        // BeforeCommand returns true to cancel the click; without one, the click always proceeds.
        var stopClick = this.BeforeCommand != null;
        if (stopClick)
        {
            stopClick = await this.BeforeCommand();
        }

        // stopped from executing the command.
        if (stopClick)
        {
            return;
        }

        // BeforeClick fires immediately, ahead of the delayed Click, so handlers can react before
        // the command runs.
        this.RaiseEvent(new RoutedEventArgs(BeforeClickEvent));
        if (_suspendTimer != null)
        {
            // The handler is attached here, and OnTick stops the timer and detaches it again after
            // one base click.
            _suspendTimer.Tick += OnTick;
            _suspendTimer.Start();
        }
    }

    private void OnTick(object sender, EventArgs? e)
    {
        base.OnClick();
        if (_suspendTimer != null)
        {
            _suspendTimer.Stop();
            _suspendTimer.Tick -= OnTick;
        }
    }
}
