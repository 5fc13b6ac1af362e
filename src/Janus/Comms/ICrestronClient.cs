namespace Janus.Comms
{
    /// <summary>
    /// The platform HTTP client, as HTTPCrestronRequest drives it. Timeout is in seconds.
    /// </summary>
    internal interface ICrestronClient
    {
        string UserName { set; }
        string Password { set; }
        string UserAgent { set; }
        bool KeepAlive { set; }
        string Accept { set; }
        int Timeout { set; }
        bool TimeoutEnabled { set; }

        ICrestronClientRequest NewRequest();
        ICrestronClientResponse Dispatch(ICrestronClientRequest request);
    }
}
