/*
 * Fetches one image by its Guid for a logged-in user. A successful answer carries, in order, the
 * id, a name, a description and the image bytes. The bytes and the name go to
 * Texture2DExtensions.FromBytes to build the texture stored on the DTS.Image.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Extensions;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Client requests the image with specified ID, as bytes of a PNG image.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_IMAGE_BYTES : BaseMessage<DTS.Image>
    {
        //  Parameters
        //
        // imageId: The image to get.

        public GET_IMAGE_BYTES(Guid imageId) =>
            request = new Packet(ClientOpCode.GET_IMAGE_BYTES, 16)
            .WriteGuid(imageId);

        protected override void PacketToRX(Packet packet,
            out DTS.Image response, out ServerError error)
        {
            // The error byte comes first, and the four fields below are present only when it is
            // ERROR_NONE.
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Guid
                var typedId = packet.ReadGuid();

                // Text
                var typedName = packet.ReadText();

                // Text
                var typedDescription = packet.ReadText();

                // Bytes
                var typedBytes = packet.ReadBytes();

                // The name is used only to create the texture and is not stored on the Image,
                // which keeps the id, the texture and the description.
                response = new DTS.Image
                {
                    id = typedId,
                    texture = Texture2DExtensions.FromBytes(typedName, typedBytes),
                    description = typedDescription,
                };
            }
            else
            {
                // Never resolved, because any error code makes the base reject instead.
                response = default(DTS.Image);
            }
        }
    }
}
