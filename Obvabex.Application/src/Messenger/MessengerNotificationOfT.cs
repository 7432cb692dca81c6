namespace Obvabex.Application.Messenger
{
    /// <summary>
    /// A message that carries a content. The two-argument form with the value first sets the
    /// content and leaves the sender empty.
    /// </summary>
    public class MessengerNotification<T> : MessengerNotification
    {
        public MessengerNotification(T content, MessengerEnum messageType)
            : base(null, messageType)
        {
            Content = content;
        }

        public MessengerNotification(object sender, MessengerEnum messageType)
            : base(sender, messageType)
        {
        }

        public MessengerNotification(object sender, T content, MessengerEnum messageType)
            : base(sender, messageType)
        {
            Content = content;
        }

        public MessengerNotification(object sender, object target, T content, MessengerEnum messageType)
            : base(sender, target, messageType)
        {
            Content = content;
        }

        public T Content { get; }
    }
}
