/*
 * Delegate for handlers that receive a sender and TabDragEventArgs.
 */
namespace Obvabex.Application.Controls.Tabs;

public delegate void TabDragEventHandler(object sender, TabDragEventArgs e);
