/*
 * Delegate for handlers that receive a sender and AnnotationsChangedEventArgs.
 */
namespace Obvabex.Application.Resources.Controls;

public delegate void AnnotationsChangedEventHandler(object sender, AnnotationsChangedEventArgs e);
