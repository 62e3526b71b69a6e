/*
 * Loads a language pack's dictionary by its id and is allowed both before and after login. The
 * reply is decoded exactly like the team and user metadata queries: an array of wire pairs turned
 * into a KeyValuePairs list.
 */
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_TRANSLATIONS : BaseMessage<KeyValuePairs>
    {
        //  Parameters
        //
        // languagePackId: The id of the language pack to query.

        public GET_TRANSLATIONS(string languagePackId) =>
            request = new Packet(Enums.ClientOpCode.GET_TRANSLATIONS, 16)
            .WriteText(languagePackId);

        protected override void PacketToRX(Packet packet, out KeyValuePairs response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
            if (error == Enums.ServerError.ERROR_NONE)
            {
                var typedKeyValuePairs = packet.ReadArray<KeyValuePair>();

                // An empty pack yields an empty values list; on error the whole response is the
                // default value instead.
                response = new KeyValuePairs() { values = new System.Collections.Generic.List<KeyValuePairs.Pair>() };
                foreach (var typedKeyValuePair in typedKeyValuePairs)
                {
                    response.values.Add(typedKeyValuePair.ToPair());
                }
            }
            else
            {
                response = default(KeyValuePairs);
            }
        }
    }
}
