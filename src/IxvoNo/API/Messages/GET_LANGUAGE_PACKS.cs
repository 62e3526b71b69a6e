/*
 * Gets the ids of all language packs as a text array, both before and after login. The request has
 * no body, and the answer is the error byte followed by the array.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_LANGUAGE_PACKS : BaseMessage<string[]>
    {
        //  Parameters
        //
        // This command has no parameters: it gets the ids of every language pack.

        public GET_LANGUAGE_PACKS() => request = new Packet(ClientOpCode.GET_LANGUAGE_PACKS, 0);

        protected override void PacketToRX(Packet packet, out string[] response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response = packet.ReadTextArray();
            }
            else
            {
                // Null here is never seen by callers, since an error code rejects the promise in
                // the base class.
                response = null;
            }
        }
    }
}
