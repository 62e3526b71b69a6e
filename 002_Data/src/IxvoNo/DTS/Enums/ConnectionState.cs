namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// the server connector's states (Disconnected to Connected), the names the messages' AllowInState attributes use for them,
    /// and the UI's own names
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        SocketConnected,
        Inited,
        Connected,

        noConnection = SocketConnected,
        loggedOut = Inited,
        NOT_LOGGED_IN = Inited,
        loggedIn = Connected,
        LOGGED_IN_MANAGER = Connected,

        Closed = 10, Closing, TimedOut, Failed, Working, NotConnected, ConnectionFailed, ConnectionLost, FailedToConnect,
        InternalServerError, NoApiKey, Reconnected, UnexpectedlyDisconnected, UserAuthenticated, WarningPersistsForALongTime
    }
}
