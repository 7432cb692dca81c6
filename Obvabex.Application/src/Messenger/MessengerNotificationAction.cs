/*
 * Extends the content-carrying message with a callback set once at construction, through which a
 * receiver passes a TCallback value back to the sender.
 */
using System;

namespace Obvabex.Application.Messenger
{
    /// <summary>
    /// A message whose receiver answers through the callback with Execute.
    /// </summary>
    public class MessengerNotificationAction<TContent, TCallback> : MessengerNotification<TContent>
    {
        private readonly Action<TCallback> _callback;

        public MessengerNotificationAction(object sender, MessengerEnum messageType, TContent content, Action<TCallback> callback)
            : base(sender, content, messageType)
        {
            _callback = callback;
        }

        public void Execute(TCallback result)
        {
            // With a null callback Execute does nothing, so receivers may call it unconditionally.
            _callback?.Invoke(result);
        }
    }
}
