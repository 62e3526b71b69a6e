/*
 * Mails one screenshot. The constructor builds the attachment, optionally writes a copy of its
 * encoded bytes to the app's persistent data folder, then packs sender, subject, body and the
 * attachment into the request.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SEND_SCREENSHOT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // mail:    Consists of:
        //      bodyText            Text body
        //      documentName        Used as attachment file name
        //      imageFormat         Image format
        //      jpegCompressionQ... Quality if JPEG image
        //      image               The actual image, also saved locally if requested
        //      sender/subject      Mail data.

        public SEND_SCREENSHOT(ScreenshotMail mail)
        {
            // The attachment name is the document name plus the lowercased format name; for
            // example, "Plan" with a format named Png becomes "Plan.png".
            string typedFilename = mail.documentName + "." + mail.imageFormat.ToString().ToLower();
            Attachment typedAttachment = new Attachment(
                typedFilename,
                mail.image,
                mail.imageFormat,
                mail.jpegCompressionQuality);

            if (mail.saveScreenshotCopyToAppFolder)
            {
                var extension = mail.imageFormat.ToString().ToLower();
                // The local name joins a 14-digit UTC timestamp, the image's own name and the
                // extension. The file is written in the constructor, before any sending, and two
                // saves of the same image within one second target the same path, so the later one
                // overwrites the earlier.
                var filePath =
                    System.IO.Path.Combine(
                        Application.persistentDataPath,
                        string.Format("{0:yyyyMMddHHmmss}_{1}.{2}",
                            System.DateTime.UtcNow, mail.image.name, extension));
                System.IO.File.WriteAllBytes(filePath, typedAttachment.body);
            }

            // 0x800 * 0x1000 is 8,388,608 bytes.
            request = new Packet(ClientOpCode.SEND_SCREENSHOT, 0x800 * 0x1000)
                     .WriteText(mail.sender)
                     .WriteText(mail.subject)
                     .WriteText(mail.bodyText)
                     .Write(typedAttachment);
        }

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
