using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Extensions;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Client requests creation of image with specified ID and bytes of a PNG image.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class POST_IMAGE_BYTES : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // image: Consists of:
        //      id              ID of the image
        //      texture.name    Name of the image
        //      description     Description of the image
        //      texture         The image itself, sent as PNG

        public POST_IMAGE_BYTES(DTS.Image image) =>
            request = new Packet(ClientOpCode.POST_IMAGE_BYTES, 16*1024)
            .WriteGuid(image.id)
            .WriteText(image.texture.name)
            .WriteText(image.description)
            .WriteBytes(image.texture.ToBytesPNG());

        /// <summary>
        /// Only a status byte comes back.
        /// </summary>
        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }

        /// <summary>
        /// Deferred sending is allowed. The PNG bytes were produced in the constructor, so a later
        /// send carries the image as it was when the message was built.
        /// </summary>
        public override bool AllowDeferredSending => true;
    }
}
