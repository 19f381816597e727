// Stands in for the TeamDev.SDK.MVVM messenger: an in-process MessageServices whose Publish hands
// the payload to the handlers subscribed to that topic.
using System;
using System.Collections.Concurrent;

namespace TeamDev.SDK.MVVM
{
    /// <summary>
    /// Hands messages from publishers to subscribers, by topic.
    /// </summary>
    public class MessageServices
    {
        private readonly ConcurrentDictionary<string, Action<object, object>> handlers = new ConcurrentDictionary<string, Action<object, object>>();

        /// <summary>
        /// The messenger of this process.
        /// </summary>
        public static MessageServices Current { get; } = new MessageServices();

        /// <summary>
        /// Calls the handler with the sender and payload of each message published on the topic.
        /// </summary>
        public void Subscribe(string topic, Action<object, object> handler)
        {
            handlers.AddOrUpdate(topic, handler, (key, subscribed) => subscribed + handler);
        }

        /// <summary>
        /// Hands the payload to the handlers subscribed to the topic.
        /// </summary>
        public void Publish(string topic, object sender, object payload)
        {
            Action<object, object> subscribed;
            if (handlers.TryGetValue(topic, out subscribed))
                subscribed(sender, payload);
        }
    }
}
