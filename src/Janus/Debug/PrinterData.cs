namespace Janus.Debug
{
    /// <summary>
    /// The Manager's record of one printer name: whether it is enabled, and how many printers use it.
    /// </summary>
    internal class PrinterData
    {
        private bool _enabled;
        private int _refs = 1;

        public PrinterData(bool enabled)
        {
            _enabled = enabled;
        }

        public void AddRef()
        {
            _refs++;
        }

        /// <summary>
        /// True once the last reference has gone.
        /// </summary>
        public bool RemoveRef()
        {
            _refs--;
            return _refs <= 0;
        }

        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        public bool IsEnabled()
        {
            return _enabled;
        }
    }
}
