/*
 * Delegate for handlers that receive a sender and RemovingPresenterEventArgs.
 */
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Controls.Tabs;

public delegate void RemovingPresenterEventHandler (object sender,RemovingPresenterEventArgs e);
