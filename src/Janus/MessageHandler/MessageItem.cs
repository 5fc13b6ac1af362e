/*
 * Holds one queued message with its tag, block position, priority, per-item timeout and retries,
 * an optional response handler, and the time it was queued. The copy constructor carries over
 * every field, that time included, so a copy reports the original's queue age until markAsQueued
 * is called on it.
 */
using System;

namespace Janus.MessageHandler
{
    /// <summary>
    /// One message on the handler's queue. Timeout and Retries are -1 where not given, which
    /// StartQueueTimer reads as the handler's defaults.
    /// </summary>
    internal class MessageItem
    {
        public object Message { get; set; }
        public string Tag { get; set; }
        public BlockTagsType TagBlock { get; set; }
        /// <summary>
        /// No constructor sets this, so it is 0 unless assigned.
        /// </summary>
        public int Priority { get; set; }
        public int Timeout { get; set; }
        public int Retries { get; set; }
        public bool InhibitTimer { get; set; }
        public object ResponseHandler { get; set; }

        /// <summary>
        /// Set when the item is created, so the age counts from construction until markAsQueued
        /// resets it.
        /// </summary>
        private DateTime _queuedAt = DateTime.Now;

        public MessageItem() : this(null, null)
        {
        }

        public MessageItem(object message, string tag) : this(message, tag, -1, -1)
        {
        }

        public MessageItem(object message, string tag, int timeout, int retries)
        {
            Message = message;
            Tag = tag;
            TagBlock = BlockTagsType.NONE;
            Timeout = timeout;
            Retries = retries;
        }

        /// <summary>
        /// A shallow copy: Message and ResponseHandler are the same objects in both items.
        /// </summary>
        public MessageItem(MessageItem copy)
        {
            Message = copy.Message;
            Tag = copy.Tag;
            TagBlock = copy.TagBlock;
            Priority = copy.Priority;
            Timeout = copy.Timeout;
            Retries = copy.Retries;
            InhibitTimer = copy.InhibitTimer;
            ResponseHandler = copy.ResponseHandler;
            _queuedAt = copy._queuedAt;
        }

        public void markAsQueued()
        {
            _queuedAt = DateTime.Now;
        }

        /// <summary>
        /// Seconds since the item was queued.
        /// </summary>
        public double getQueueAge()
        {
            // Example: an item marked as queued 2.5 seconds ago gives 2.5, with the fraction kept
            // because TotalSeconds is a double.
            return (DateTime.Now - _queuedAt).TotalSeconds;
        }
    }
}
