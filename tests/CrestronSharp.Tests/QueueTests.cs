/*
 * Checks MessageHandlerBase's queue through a subclass with no network: send order by priority,
 * which message a dropped connection puts back, and how tags remove queued messages. Tests read
 * the protected _lstMessages queue and drive sending by hand with SendNextMessage.
 */
using System.Collections.Generic;
using System.Linq;
using Janus.MessageHandler;
using Xunit;

namespace CrestronSharp.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// A handler with no network: what it sends is kept in Sent. Its comms are never opened,
        /// so AddMessage only queues.
        /// </summary>
        private class Handler : MessageHandlerBase
        {
            private readonly List<object> _sent = new List<object>();

            /// <summary>
            /// Records the payload instead of sending it, so tests can compare the send order.
            /// </summary>
            protected override void SendToNetwork(MessageItem msg)
            {
                _sent.Add(msg.Message);
            }

            protected override void _connect()
            {
            }

            protected override void _disconnect()
            {
            }

            /// <summary>
            /// Opening comms and reporting connected lets AddMessage send at once rather than only
            /// queue.
            /// </summary>
            public void Open()
            {
                OpenComms();
                OnConnectionStatusChanged(true);
            }

            public void Drop()
            {
                Disconnect(false);
            }

            /// <summary>
            /// Loops until the queue is empty, so it ends only because SendNextMessage takes each
            /// message off _lstMessages.
            /// </summary>
            public List<object> SendAll()
            {
                while (_lstMessages.Count > 0) SendNextMessage();
                return _sent;
            }
        }

        [Fact]
        public void Messages_GoOutByDescendingPriorityThenInTheOrderAdded()
        {
            Handler handler = new Handler();
            handler.AddMessage(new MessageItem("low1", null));
            handler.AddMessage(new MessageItem("high", null) { Priority = 5 });
            handler.AddMessage(new MessageItem("low2", null));
            handler.AddMessage(new MessageItem("middle", null) { Priority = 2 });

            // Priority 5 beats 2, and the two default-priority messages keep the order they were
            // added in.
            Assert.Equal(new object[] { "high", "middle", "low1", "low2" }, handler.SendAll());
        }

        [Fact]
        public void Drop_RequeuesOnlyTheMessageInFlightAfterPlainMessages()
        {
            Handler handler = new Handler();
            handler.Open();
            // With comms open, this one goes out at once, and the next waits in the queue.
            handler.AddMessage(new MessageItem("answered", null));
            handler.AddMessage(new MessageItem("inFlight", null));
            // The answer to the first sends the second.
            handler.SendNextMessage();
            handler.Drop();

            // Only the message in flight when the link dropped comes back; the answered one is not
            // requeued.
            Assert.Equal(new object[] { "inFlight" }, handler._lstMessages.Select(m => m.Message));
        }

        [Fact]
        public void TaggedMessage_DropsTheQueuedSinglesAndBlocksWithItsTag()
        {
            Handler handler = new Handler();
            handler.AddMessage(new MessageItem("single", "A"));
            handler.AddMessage(new MessageItem("endWithoutStart", "A") { TagBlock = BlockTagsType.BLOCKEND });
            handler.AddMessage(new MessageItem("start", "A") { TagBlock = BlockTagsType.BLOCKSTART });
            handler.AddMessage(new MessageItem("end", "A") { TagBlock = BlockTagsType.BLOCKEND });
            handler.AddMessage(new MessageItem("other", "B"));
            handler.AddMessage(new MessageItem("new", "A"));

            // Once all six are queued, the plain A message and the A start/end pair are gone; the
            // BLOCKEND without a start stays, as do the B message and the newest A.
            Assert.Equal(new object[] { "endWithoutStart", "other", "new" }, handler.SendAll());
        }
    }
}
