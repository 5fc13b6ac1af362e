using System;
using Crestron.SimplSharp;

namespace Janus.Timer
{
    /// <summary>
    /// A one-shot timer: Callback fires once, on a pool thread, ms after CreateTimer or Start. Once
    /// Stop has been called the pending fire does not come. An exception thrown by the callback is
    /// printed on the console and goes no further.
    /// </summary>
    internal class AsyncTimer
    {
        public delegate void TimerCallback(AsyncTimer firedBy);
        public TimerCallback Callback { get; set; }
        public string Name { get; private set; }

        private System.Threading.Timer _timer;
        private readonly object _lock = new object();

        public AsyncTimer(string name)
        {
            Name = name;
        }

        public void CreateTimer(int ms)
        {
            Start(ms);
        }

        public void Start(int ms)
        {
            lock (_lock)
            {
                Stop();
                _timer = new System.Threading.Timer(Fire);
                _timer.Change(ms, System.Threading.Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void Fire(object state)
        {
            lock (_lock)
            {
                // A timer that was stopped or replaced since it was set does nothing.
                if (_timer == null || !ReferenceEquals(state, _timer)) return;
                _timer.Dispose();
                _timer = null;
            }
            try
            {
                if (Callback != null) Callback(this);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("AsyncTimer " + Name + ": callback failed - " + e.Message);
            }
        }
    }
}
