/*
 * Downloads a server-side file by its path and name, logged in only. The answer holds just the
 * error byte and the raw bytes, so the path given to the constructor is kept and paired with those
 * bytes.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_FILE : BaseMessage<FileWrapper>
    {
        //  Parameters
        //
        // filePathAndName: The file kept on the server.

        private readonly string filePathAndName;

        public GET_FILE(string filePathAndName)
        {
            // Stored because the reply does not repeat the path, and PacketToRX needs it for
            // FileWrapper.FromFullPath.
            this.filePathAndName = filePathAndName;
            request = new Packet(ClientOpCode.GET_FILE, 200)
                .WriteText(filePathAndName);
        }

        protected override void PacketToRX(Packet packet, out FileWrapper response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // The bytes are everything after the error byte, and the FileWrapper is built from
                // the path sent in the request.
                response = FileWrapper.FromFullPath(filePathAndName, packet.ReadBytes());
            }
            else
            {
                response = default(FileWrapper);
            }
        }
    }
}
