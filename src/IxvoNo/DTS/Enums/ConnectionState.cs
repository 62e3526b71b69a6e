namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// the server connector's states (Disconnected to Connected), the names the messages' AllowInState attributes use for them,
    /// and the UI's own names
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Numbered 0 to 4 in this order, and every alias is one of these five values. A switch may
        /// therefore list only one name per value, and ToString may return any of them.
        /// </summary>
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

        // the UI's names: after a drop the connector passes Disconnected, Connecting, SocketConnected (the "connection gone" names);
        // Inited is connected without a user (login and sign-up possible), Connected is logged in
        Closed = Disconnected, Failed = Disconnected, ConnectionLost = Disconnected,
        TimedOut = Connecting, FailedToConnect = Connecting, ConnectionFailed = Connecting,
        Closing = SocketConnected, UnexpectedlyDisconnected = SocketConnected, Working = SocketConnected,
        UserAuthenticated = Inited, InternalServerError = Inited, NoApiKey = Inited, Reconnected = Inited, NotConnected = Inited,
        WarningPersistsForALongTime = Connected
    }
}
