using StackExchange.Redis;
using Step.Model.DTOModels;
using System;
using System.Text.Json;

namespace Step.Database.Controllers
{
    /// <summary>
    /// Sends messages through the Redis server on localhost.
    /// </summary>
    public static class RedisController
    {
        /// <summary>
        /// Channel the messages are published on.
        /// </summary>
        public const string MessageChannel = "STEP_MESSAGES";

        private static readonly Lazy<ConnectionMultiplexer> Redis = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect("localhost"));

        /// <summary>
        /// Publishes the message, as JSON, on MessageChannel.
        /// </summary>
        public static void SendMessage(DTOMessageModel message)
        {
            Redis.Value.GetSubscriber().Publish(RedisChannel.Literal(MessageChannel), JsonSerializer.Serialize(message));
        }
    }
}
