using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Janus.Timer;
using Janus.Utils;
using Janus.Debug;

namespace Janus.MessageHandler
{
    /// <summary>
    /// Base for a connection-managing message queue. Subclasses supply _connect, _disconnect and
    /// SendToNetwork, and report back through OnConnectionStatusChanged, HeartbeatReceived and
    /// NetworkResponseReceived.
    /// </summary>
    internal abstract class MessageHandlerBase
    {
        #region EVENTS
        public delegate void ConnectStateChangedEventHandler(int newState, int oldState);
        private ConnectStateChangedEventHandler _onConnectStateChanged;
        /// <summary>
        /// Add and remove are synchronized so subscribers can attach from other threads while the
        /// handler raises the event.
        /// </summary>
        public event ConnectStateChangedEventHandler onConnectStateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _onConnectStateChanged += value; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _onConnectStateChanged -= value; }
        }
        #endregion

        #region CONSTANTS
        //Connect states
        public const int NOT_CONNECTED = 0;

        public const int CREATING_CONNECTION = 1;
        //- CREATING_CONNECTION -> NOT_CONNECTED
        //- CREATING_CONNECTION -> CONNECTED
        //- CREATING_CONNECTION -> OPERATIONAL

        public const int CONNECTED = 2;
        //- CONNECTED -> NOT_CONNECTED
        //- CONNECTED -> OPERATIONAL

        public const int FIRST_DERIVED_CONNECTION_STATE = 3;

        /// <summary>
        /// OPERATIONAL is short.MaxValue so derived states numbered from
        /// FIRST_DERIVED_CONNECTION_STATE upward stay below it, and every state above NOT_CONNECTED
        /// counts as connected in Disconnect.
        /// </summary>
        public const int OPERATIONAL = short.MaxValue;
        //- OPERATIONAL -> NOT_CONNECTED

        protected int CONNECTION_TIMEOUT = 30000;
        /// <summary>
        /// Used when StartQueueTimer is passed -1 for retry. At 0 a timed-out message is not
        /// resent, and the handler reconnects instead.
        /// </summary>
        protected int CONNECTION_RETRY = 0;
        /// <summary>
        /// Milliseconds to wait after a send before the next queued message goes out. 0 or less
        /// disables pacing.
        /// </summary>
        protected int DELAY_BETWEEN_MESSAGES = 0;
        /// <summary>
        /// Heartbeat interval in milliseconds. 0 or less turns heartbeats off.
        /// </summary>
        protected int PING_TIME_PERIOD = 30000;
        /// <summary>
        /// Reconnect delay used when OnDisconnected returns a reconnect time of 0 or less.
        /// </summary>
        protected int DEFERRED_CONNECT_TIME = 3000;

        //retryNum is set to this if the next message should be sent when the
        //response to the current message is received
        public const int EXPECT_NO_RESPONSE = -2;
        protected System.Text.Encoding ENCODING = System.Text.Encoding.UTF8;
        /// <summary>
        /// Code page 28591 maps each byte 0-255 to one char, so binary payloads survive a string
        /// round trip.
        /// </summary>
        protected System.Text.Encoding BYTE_ENCODING = System.Text.Encoding.GetEncoding(28591);  // ISO-8859-1


        #endregion

        #region PROPS  / FIELDS
        //Timers
        private Janus.Timer.AsyncTimer _delayBetweenMessagesTimer = null;
        private Janus.Timer.AsyncTimer _deferredConnectTimer = null;

        /// <summary>
        /// Pending messages ordered by descending priority, FIFO within a priority. Removed entries
        /// stay in the list with a null Message until SendNextMessage skips them.
        /// </summary>
        protected internal List<MessageItem> _lstMessages = new List<MessageItem>();
        protected internal Sync _messagesLock = new Sync();
        /// <summary>
        /// Copies of messages sent since the last completed block. Disconnect re-queues them so a
        /// partial block is resent after reconnecting.
        /// </summary>
        protected internal List<MessageItem> _lstRetry = new List<MessageItem>();
        /// <summary>
        /// Message awaiting a response. While it is non-null AddMessage only queues and does not
        /// send.
        /// </summary>
        protected internal MessageItem _currentMessage = null;
        private Janus.Timer.AsyncTimer _queueTimer;
        private Janus.Timer.AsyncTimer _pingTimer = null;
        private Janus.Timer.AsyncTimer _connectingFailedTimer = null; //connection timeout timer
        protected Janus.Debug.Printer _debug;
        protected Janus.Debug.Printer _commsDebug;

        private bool _commsOpen = false;
        public string DebugSystem { get { return _debug.Name; } }
        protected bool CommsOpen { get { return _commsOpen; } }
        private int _connectState = NOT_CONNECTED;
        protected int ConnectState { get { return _connectState; } }
        #endregion

        protected MessageHandlerBase()
        {
            _debug = Janus.Debug.Manager.CreatePrinter(this);
            _commsDebug = Janus.Debug.Manager.CreatePrinter(this, "COMMS");
            _debug.PrintLine("Created message handler");
        }

        #region ABSTRACTS
        protected abstract void SendToNetwork(MessageItem msg);

        protected abstract void _connect();

        protected abstract void _disconnect();

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Marks comms wanted and connects only from NOT_CONNECTED. Later disconnects will
        /// auto-reconnect while comms stay open.
        /// </summary>
        public void OpenComms()
        {
            _debug.PrintLine("openComms() " + _connectState);
            _commsOpen = true;
            if (_connectState == NOT_CONNECTED) Connect();
        }

        /// <summary>
        /// Drops everything queued, in flight or awaiting retry before disconnecting, so nothing is
        /// resent when comms reopen.
        /// </summary>
        public void CloseComms()
        {
            _debug.PrintLine("closing connection");
            if (_commsOpen)
            {
                _commsOpen = false;
                try
                {
                    _messagesLock.Lock();
                    _lstMessages.Clear();
                }
                finally { _messagesLock.Unlock(); }
                // The retry list and current message are touched outside the queue lock.
                _lstRetry.Clear();
                _currentMessage = null;
                _debug.PrintLine("Disconnect false 1");
                Disconnect(false);
                SetConnectState(NOT_CONNECTED);
            }
        }

        /// <summary>
        /// Disconnect(false) keeps the retry copies, which it moves back onto the queue before
        /// connecting again.
        /// </summary>
        protected virtual void Reconnect()
        {
            if (_commsOpen)
            {
                _debug.PrintLine("Disconnect false 2");
                Disconnect(false);
                Connect();
            }
        }

        //don't send any requests that are on the queue with this 'tag'
        private void RemoveTaggedBlocks(String tag)
        {
            // Removal runs from the first matching BLOCKSTART or SINGLE to the BLOCKEND or SINGLE
            // that closes it. A non-matching or already removed item also stops it. For example,
            // tag "A" items START, MID, END, START are all nulled, while a MID with no START
            // before it is kept.
            Boolean remove = false;
            try
            {
                _messagesLock.Lock();
                foreach (MessageItem m in _lstMessages)
                {
                    if (m.Message != null && m.Tag == tag)
                    {
                        // Once removal has started it carries on through MID items.
                        remove = remove || m.TagBlock == BlockTagsType.BLOCKSTART || m.TagBlock == BlockTagsType.SINGLE;
                        if (remove)
                        {
                            _debug.PrintLine("Queue:removeTaggedBlocks(), removing: { value=" + m.Message.ToString() + ", blockState=" + m.TagBlock + " }");
                            // Items are nulled rather than removed so the list is not changed
                            // while being enumerated.
                            m.Message = null;
                        }
                        // Removal stops after the closing item of the block.
                        remove = remove && (m.TagBlock != BlockTagsType.BLOCKEND && m.TagBlock != BlockTagsType.SINGLE);
                    }
                    else remove = false; //turn off removal
                }
            }
            finally { _messagesLock.Unlock(); }
        }

        /**
         *  Take a message and add it to our queue of messages 
         *  If we are ready then send it straight away otherwise send to connect.
         *  @param msgItm MessageItem to queue
         */
        public void AddMessage(MessageItem msgItm)
        {
            // Messages with a null payload are ignored and never reach the queue.
            if (msgItm == null || msgItm.Message == null) //priority is an int so can't be null. 
            {
                _debug.PrintLine("AddMessage called with null item!");
                return;
            }

            // If we are sending a blockStart message remove leftover messages from the same handler
            if (msgItm.Tag != null)
            {
                // A new tagged block or a plain tagged message replaces any unsent messages with
                // the same tag. Continuation items (MID or END) must not clear their own block.
                if ((msgItm.TagBlock == BlockTagsType.BLOCKSTART) || (msgItm.TagBlock == BlockTagsType.NONE))
                {
                    _debug.PrintLine("Adding: " + msgItm.Message.ToString() + " and removing all previous with tag: " + msgItm.Tag);
                    RemoveTaggedBlocks(msgItm.Tag);
                }
            }
            // TagBlock is set before the copy is made, so the caller's item is changed as well.
            if (msgItm.TagBlock == BlockTagsType.NONE) // no block marker for this message so default to SINGLE
            {
                msgItm.TagBlock = BlockTagsType.SINGLE;
            }
            // created an ordered queue based upon priority of MessageItem.
            // more than 1 item per priority level
            try
            {
                _debug.PrintLine("Locking queue to add message");
                _messagesLock.Lock();
                // The queue holds its own copy so later changes by the caller do not alter what is
                // sent.
                MessageItem mi = new MessageItem(msgItm); //keep copy of msgItm
                int i = _lstMessages.Count;
                while (i > 0 && mi.Priority > _lstMessages.ElementAt(i - 1).Priority) i--; //find our spot at the end of the list
                mi.markAsQueued();
                _lstMessages.Insert(i, mi);

                _debug.PrintLine("Message added to queue: " + msgItm.Tag + " at " + i + " of " + _lstMessages.Count);

            }
            finally
            {
                _messagesLock.Unlock();
                _debug.PrintLine("Unlocked queue after add message");
            }

            // Now the connection part :
            _debug.PrintLine("_connectState  " + _connectState + "   _commsOpen " + _commsOpen);
            //check for error on comms - if the age is over 2mins - something has happened to consider it stopped
            if (_currentMessage != null && _lstMessages.Count > 0 && (_lstMessages.First().getQueueAge() > 120)) //age in seconds
            {
                _debug.PrintLine("Queue has been blocked for 2 minutes. Cancelling wait for response to " + _currentMessage.Message.ToString());
                _currentMessage = null;
            }

            // if connected and ready to go send it
            if (_connectState == OPERATIONAL && _currentMessage == null)
            {
                SendNextMessage();
            }
                // otherwise open comms so we connect and will send it later.
            else if (_commsOpen)
            {
                // Connect does nothing unless the state is NOT_CONNECTED, so repeated adds while
                // connecting start no new attempts.
                Connect();
            }
        }

        protected virtual void OnConnected()
        {
            SetConnectState(OPERATIONAL);
            //after connection, we're ready for some data, so set heart beat timer
            if (PING_TIME_PERIOD > 0)
            {
                _pingTimer = new Janus.Timer.AsyncTimer("PingTimer");
                _pingTimer.Callback = _onSendHeartbeat;
                _pingTimer.CreateTimer(PING_TIME_PERIOD);
            }
        }

        /// <summary>
        /// Override to stop auto-reconnect or set a reconnect delay in ms. The defaults reconnect
        /// after DEFERRED_CONNECT_TIME.
        /// </summary>
        protected virtual void OnDisconnected(out bool keepDisconnected, out int reconnectTime)
        {
            keepDisconnected = false;
            reconnectTime = 0;
        }

        /// <summary>
        /// Generally do something like send "V" to see if the device still respondes
        /// </summary>
        protected virtual void OnSendHeartbeat()
        {
            HeartbeatReceived(); //assume it's okay because it's a dummy :)
        }

        protected virtual void OnSendMessageNow(MessageItem msg)
        {
            SendToNetwork(msg);
        }

        protected void SendImmediateMessage(MessageItem msg)
        {
            _debug.PrintLine("Sending: " + msg.Message);
            // The retry list is reset only after a completed block or an unblocked message, so an
            // unfinished block keeps every part for resending.
            if (_currentMessage != null && (_currentMessage.TagBlock == BlockTagsType.BLOCKEND || _currentMessage.TagBlock == BlockTagsType.NONE || _currentMessage.TagBlock == BlockTagsType.SINGLE))
            {
                _lstRetry.Clear();
            } //clear out all message that have been blocks unless it's an incomplete block 
            //add a copy to the retry list
            _lstRetry.Add(new MessageItem(msg));
            _currentMessage = msg;
            OnSendMessageNow(msg);
        }

        protected void SetConnectState(int connectState)
        {
            //talk to UI to say we're connected
            int oldState = _connectState;
            _connectState = connectState;
            // Raised on every call, even when the state does not change.
            if (_onConnectStateChanged != null) _onConnectStateChanged(connectState, oldState);
        }

        protected void HeartbeatReceived()
        {
            _debug.PrintLine("heartbeatReceived");
            // Each heartbeat reply restarts the full ping period, so pings go out only after
            // PING_TIME_PERIOD of silence.
            if (_pingTimer != null) _pingTimer.Stop();

            if (PING_TIME_PERIOD > 0)
            {
                //reset heart beat timer
                _pingTimer = new AsyncTimer("PingTimer");
                _pingTimer.Callback = _onSendHeartbeat;
                _pingTimer.CreateTimer(PING_TIME_PERIOD);
            }
        }

        protected void NetworkResponseReceived()
        {
            StopQueueTimer(); //don't need timer anymore
        }

        #endregion

        /*********************************************************
         * INTERNAL TIMER CALLBACK METHODS
         *********************************************************/

        #region INTERNAL TIMER CALLBACK METHODS

        private void Connect()
        {
            _debug.PrintLine("Connect() " + _connectState);
            // Only one attempt at a time, and any in-flight message is dropped because the new
            // link cannot answer it.
            if (_connectState == NOT_CONNECTED)
            {
                _debug.PrintLine("_connect()");
                _currentMessage = null;
                SetConnectState(CREATING_CONNECTION);
                _connect();

                //start connecting-is-taking-too-long-so-fail timer
                if (CONNECTION_TIMEOUT > 0)
                {
                    if (_connectingFailedTimer != null) _connectingFailedTimer.Stop();
                    _connectingFailedTimer = new Janus.Timer.AsyncTimer("ConnectingFailedTimer");
                    _connectingFailedTimer.Callback = OnConnectingFailedCallback;
                    _connectingFailedTimer.Start(CONNECTION_TIMEOUT);
                }
            }
        }

        /// <summary>
        /// Fires if no connected report arrives within CONNECTION_TIMEOUT. It is treated as a
        /// disconnect, which schedules the deferred reconnect.
        /// </summary>
        private void OnConnectingFailedCallback(AsyncTimer timer)
        {
            _debug.PrintLine("Failed to connect after trying to " + CONNECTION_TIMEOUT + "ms.  Disconnecting");
            _connectingFailedTimer = null; //the timer is finished

            if (_connectState == CREATING_CONNECTION)
            {
                _debug.PrintLine("Disconnect false 3");
                Disconnect(false); //and officially close(erm we're closed already actually)
                OnConnectionStatusChanged(false);
            }
        }

        protected virtual void Disconnect(bool discardRetryQueue)
        {
            _debug.PrintLine("Disconnect()");
            // In NOT_CONNECTED this does nothing, so the timers are not cleared in that state.
            if (_connectState > NOT_CONNECTED)
            {
                // Retry copies are appended to the end of the queue, not in priority order, and
                // only when a message was in flight while OPERATIONAL.
                if (_connectState == OPERATIONAL && _currentMessage != null)
                {
                    while (_lstRetry.Count > 0)
                    {
                        MessageItem mi = _lstRetry.First();
                        try
                        {
                            byte[] b = mi.Message as byte[];
                            if (b == null)
                            {
                                b = ENCODING.GetBytes((string)mi.Message);
                            }
                            _debug.PrintLine("Meta: " + ENCODING.GetString(b, 0, b.Length));
                        }
                        catch (Exception)
                        {
                            _debug.PrintLine("Meta: couldn't be printed");
                        }
                        _lstRetry.RemoveAt(0);
                        if (!discardRetryQueue)
                        {
                            try
                            {
                                _messagesLock.Lock();
                                mi.markAsQueued();
                                _lstMessages.Add(mi);

                            }
                            finally { _messagesLock.Unlock(); }
                        }
                    }
                }

                _debug.PrintLine("comms disconnect");
                _disconnect();
                SetConnectState(NOT_CONNECTED);
                bool keepDisconnected;
                int reconnectTime;
                // The out values are ignored here. Only OnConnectionStatusChanged(false) schedules
                // a reconnect.
                OnDisconnected(out keepDisconnected, out reconnectTime);
                StopQueueTimer();
                if (_pingTimer != null) _pingTimer.Stop();
                if (_deferredConnectTimer != null)
                {
                    _deferredConnectTimer.Stop();
                    _deferredConnectTimer = null;
                }
                if (_delayBetweenMessagesTimer != null)
                {
                    _delayBetweenMessagesTimer.Stop();
                    _delayBetweenMessagesTimer = null;
                }
                if (discardRetryQueue)
                {
                    _currentMessage = null;
                }
            }
        }

        protected virtual void OnConnectionStatusChanged(bool connected)
        {
            _debug.PrintLine("OnConnectionStatusChanged(" + connected + ")");
            if (connected)
            {
                // Subclasses may override OnConnected to stay in CONNECTED, for example during a
                // handshake, before they go OPERATIONAL.
                SetConnectState(CONNECTED); // Our state could now be CONNECTED or OPERATIONAL depending upon extended handler implentation
                if (_connectingFailedTimer != null)
                {
                    _connectingFailedTimer.Stop(); //not timed out
                    _connectingFailedTimer = null;
                }
                if (_deferredConnectTimer != null)
                {
                    _deferredConnectTimer.Stop();
                    _deferredConnectTimer = null;
                }
                OnConnected(); //this will send us into an operational state
            }
            else
            {
                bool keepDisconnected;
                int reconnectTime;
                OnDisconnected(out keepDisconnected, out reconnectTime);
                SetConnectState(NOT_CONNECTED);
                _debug.PrintLine("defer connect? _commsOpen " + _commsOpen + " keepDisconnected " + keepDisconnected);
                if (_commsOpen && !keepDisconnected)
                {
                    // Any earlier deferred timer is replaced, so only one reconnect is pending.
                    reconnectTime = (reconnectTime > 0) ? reconnectTime : DEFERRED_CONNECT_TIME;
                    if (_deferredConnectTimer != null) _deferredConnectTimer.Stop();
                    _deferredConnectTimer = new Janus.Timer.AsyncTimer("DeferredConnectTimer");
                    _deferredConnectTimer.Callback = DeferredConnect;
                    _deferredConnectTimer.CreateTimer(reconnectTime);
                }
            }
        }

        private void DeferredConnect(AsyncTimer from)
        {
            _debug.PrintLine("DeferredConnect timeout");
            if (_deferredConnectTimer != null)
            {
                _deferredConnectTimer.Stop();
                _deferredConnectTimer = null;
            }

            Connect();
        }

        private void _onSendHeartbeat(AsyncTimer firedBy)
        {
            _debug.PrintLine("_onSendHeartbeat() called");
            //we don't need this anymore we'll create it again immediately
            if (_pingTimer != null) _pingTimer.Stop();
            OnSendHeartbeat();
        }


        #endregion

        /*********************************************************
         * INTERNAL QUEUE MANAGEMENT METHODS
         *********************************************************/
        #region INTERNAL QUEUE MANAGEMENT METHODS

        /// <summary>
        /// Set a timer to delay between messages being sent.  This is sometimes necessary for some complex devices.
        /// If we have a timer then we delay the sending of the next message until the timeout has occurred. 
        /// Dont forget when the timeout callback is called to unset the time i.e. delayBetweenMessagesTimer=null
        /// This is done in delayBetweenMessagesTimeOut()
        /// </summary>
        /// <returns></returns>
        protected internal bool DelayNextMessage()
        {
            // While this timer is alive SendNextMessage returns at once.
            // DelayBetweenMessagesTimeOut clears it and sends.
            bool has_delay = DELAY_BETWEEN_MESSAGES > 0;
            if (has_delay)
            {
                if (_delayBetweenMessagesTimer != null)
                    _delayBetweenMessagesTimer.Stop();
                _delayBetweenMessagesTimer = new Janus.Timer.AsyncTimer("DelayBetweenMessagesTimer");
                _delayBetweenMessagesTimer.Callback = DelayBetweenMessagesTimeOut;
                _delayBetweenMessagesTimer.CreateTimer(DELAY_BETWEEN_MESSAGES);
            }
            return has_delay;
        }

        /// <summary>
        /// A wrapper allowing us to set it not to care about polls
        /// </summary>
        protected internal void SendNextMessage()
        {
            SendNextMessage(false);
        }

        /// <summary>
        /// the  main queue handler.
        /// it takes the next message off the queue, skipping removed ones,
        /// and sends it to the network.
        /// a copy is kept in the retry list so it can be resent
        /// (since this is an unreliable service).
        /// if the queue is empty the next poll is sent instead.
        /// </summary>
        /// <param name="immediatePoll">Should the poll be immediate (for mixed handlers only)</param>
        protected internal void SendNextMessage(bool immediatePoll)
        {
            if (_delayBetweenMessagesTimer != null)
            {
                _debug.PrintLine("SendNextMessage() - delaying between Messages");
                return;
            }
            _debug.PrintLine("SendNextMsg()");
            _debug.PrintLine("Number in QUEUE " + _lstMessages.Count);
            // Polls go out only when the queue is empty, so queued commands always come before
            // polling.
            if (_lstMessages.Count == 0)
            {
                _debug.PrintLine("No more messages to send");
                _currentMessage = null;
                _lstRetry.Clear();
                StopQueueTimer();
                SendNextPoll(immediatePoll);
                return;
            }
            MessageItem nxt = new MessageItem();
            try
            {
                _debug.PrintLine("Locking queue to remove message");
                _messagesLock.Lock();
                // Skips entries nulled by RemoveTaggedBlocks. If everything left was nulled, nxt
                // stays empty.
                while (nxt.Message == null && _lstMessages.Count > 0)
                {
                    nxt = _lstMessages.First();
                    _lstMessages.RemoveAt(0);
                }
            }
            finally
            {
                _messagesLock.Unlock();
                _debug.PrintLine("Unlocked queue, removed message: " + nxt.Message + " remaining: " + _lstMessages.Count);

            }
            if (nxt.Message == null)
            {
                // The queue is now empty, so this call reaches the poll branch.
                SendNextMessage(); // nothing worth sending
            }
            else
            {
                SendImmediateMessage(nxt);
            }
        }

        /// <summary>
        /// Send the next poll when we are sure no background message are waiting
        /// </summary>
        protected virtual void SendNextPoll()
        {

        }

        protected virtual void SendNextPoll(bool immediatePoll)
        {
            SendNextPoll();
        }

        private void DelayBetweenMessagesTimeOut(AsyncTimer firedBy)
        {
            _debug.PrintLine("_delayBetweenMessagesTimeOut()");
            if (_delayBetweenMessagesTimer != null)
            {
                _delayBetweenMessagesTimer.Stop();
                _delayBetweenMessagesTimer = null;
            }
            SendNextMessage();
        }

        /// <summary>
        /// This is the message resend timer.
        /// Messages are sent and then resent if no response come in some timeout period.
        /// This sets that timer up.
        /// QueueTimeOut is called when the timer fires.
        /// </summary>
        /// <param name="timeout">no. of milliseconds to wait</param>
        /// <param name="retry">retry times (so resend that number of times before giving up</param>
        protected internal void StartQueueTimer(int timeout, int retry)
        {
            StopQueueTimer();
            // -1 selects the class default for either argument.
            timeout = (timeout != -1) ? timeout : CONNECTION_TIMEOUT;
            retry = (retry != -1) ? retry : CONNECTION_RETRY;

            if (timeout > 0) _debug.PrintLine("_startQueueTimer  " + timeout);
            else
            {
                // A timeout of 0 still fires after 1 ms, so a message needing no wait moves the
                // queue on promptly.
                timeout = 1; //pace gaps at 1.
                _debug.PrintLine("_startQueueTimer - to pace ");
            }
            if (_currentMessage != null)
            {
                _currentMessage.Retries = retry;
                _debug.PrintLine("_startQueueTimer retry num = " + retry);
            }
            _queueTimer = new Janus.Timer.AsyncTimer("QueueTimeOut");
            _queueTimer.Callback = QueueTimeOut;
            _queueTimer.CreateTimer(timeout);
        }

        /// <summary>
        /// called when queue time exceeds 
        /// assume failure from comms - reset everything and try it all again.
        /// </summary>
        /// <param name="firedBy"></param>
        private void QueueTimeOut(AsyncTimer firedBy)
        {
            _debug.PrintLine("_queueTimeOut timer timeout  " + _currentMessage);
            if (_currentMessage != null)
            {
                // The timer is not restarted here, so a resend relies on the subclass calling
                // StartQueueTimer again.
                if (_currentMessage.Retries > 0)
                {
                    //resend
                    _currentMessage.Retries = _currentMessage.Retries - 1;
                    _debug.PrintLine("retry (" + _currentMessage.Retries + ") " + _currentMessage);
                    OnSendMessageNow(_currentMessage);
                }
                else
                {
                    StopQueueTimer();
                    if (_currentMessage.Retries == EXPECT_NO_RESPONSE)
                    { // Telnet messages expect no response
                        _currentMessage = null;
                        SendNextMessage();
                    }
                    // Timed out with no more retries - if the Retry flag is negative it means timed out so there is no need
                    // to try to take action that might restore communication 
                    // Just leave the handler and wait until the poll or something triggers a new send
                    else if (_currentMessage.Retries < 0)
                    {
                        SendNextMessage();
                    }
                    else
                    {
                        //reconnect - reconnect now includes resending all messages in the retry queue
                        Reconnect(); //this will resend what we have just now
                    }
                }
            }
            else
            {
                // A timeout with nothing in flight is treated as a stalled link.
                Reconnect(); //resend        
            }
        }

        private void StopQueueTimer()
        {
            _debug.PrintLine("Stopping queue timer");
            if (_queueTimer != null)
            {
                _queueTimer.Stop();
                _queueTimer = null;
            }
        }

        #endregion
    }
}
