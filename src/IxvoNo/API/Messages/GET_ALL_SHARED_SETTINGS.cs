/*
 * Fetches the settings shared by every database, usable whether or not the user is logged in. On
 * ERROR_NONE the packet holds an array of KeyValuePair records, and each is converted with ToPair
 * and appended in server order.
 */
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_ALL_SHARED_SETTINGS : BaseMessage<KeyValuePairs>
    {
        //  Parameters
        //
        // This command has no parameters: it gets the settings shared by every database.

        public GET_ALL_SHARED_SETTINGS() => request = new Packet(Enums.ClientOpCode.GET_ALL_SHARED_SETTINGS, 0);

        protected override void PacketToRX(Packet packet, out KeyValuePairs response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
            if (error == Enums.ServerError.ERROR_NONE)
            {
                var typedKeyValuePairs = packet.ReadArray<KeyValuePair>();

                // A fresh list is always created on success, so an empty array yields an empty
                // values list.
                response = new KeyValuePairs() { values = new System.Collections.Generic.List<KeyValuePairs.Pair>() };
                foreach (var typedKeyValuePair in typedKeyValuePairs)
                {
                    response.values.Add(typedKeyValuePair.ToPair());
                }
            }
            else
            {
                // This value is discarded, because any non-zero error makes the base reject the
                // promise instead of resolving it.
                response = default(KeyValuePairs);
            }
        }
    }
}
