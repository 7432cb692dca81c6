using GalaSoft.MvvmLight.Messaging;

namespace Obvabex.Application.Messenger
{
    /// <summary>
    /// A message of the given type from a sender, optionally meant for one target only.
    /// </summary>
    public class MessengerNotification : MessageBase
    {
        public MessengerNotification(object sender, MessengerEnum messageType)
            : base(sender)
        {
            Type = messageType;
        }

        public MessengerNotification(object sender, object target, MessengerEnum messageType)
            : base(sender, target)
        {
            Type = messageType;
        }

        public MessengerEnum Type { get; }
    }
}
