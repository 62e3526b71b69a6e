namespace IxvoNo.API
{
    /// <summary>
    /// Class containing constants that can be used by both server and client.
    /// </summary>
    public static class Vars
    {
        /// <summary>
        /// Integer identifying this specific version of the protocol.
        /// </summary>
        public const ushort clientProtocolVersion = 1326;
    }
}
