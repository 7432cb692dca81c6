/*
 * Delegate for handlers that receive a sender and ContainerOverrideEventArgs.
 */
using System.Windows;

namespace Obvabex.Application.Controls.Tabs;

public delegate void ContainerOverrideEventHandler (object sender, ContainerOverrideEventArgs e);
