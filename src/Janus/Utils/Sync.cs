using System.Threading;

namespace Janus.Utils
{
    /// <summary>
    /// A re-entrant lock: the thread that holds it may take it again, and must release it as often.
    /// </summary>
    internal class Sync
    {
        private readonly object _lock = new object();

        public void Lock()
        {
            Monitor.Enter(_lock);
        }

        public void Unlock()
        {
            Monitor.Exit(_lock);
        }
    }
}
