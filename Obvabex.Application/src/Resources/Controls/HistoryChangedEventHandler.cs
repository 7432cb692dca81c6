/*
 * Delegate for handlers that receive a sender and HistoryChangedEventArgs.
 */
namespace Obvabex.Application.Resources.Controls;

public delegate void HistoryChangedEventHandler(object sender, HistoryChangedEventArgs e);
