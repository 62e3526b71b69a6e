using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SEND_SUMMARY_REPORT_2 : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // mail:    Contents
        //          showTitlePage                   Whether the title page is added.
        //          showImagesPage                  Whether the images page is added.
        //          showPricesPage                  Whether the prices page is added.
        //          documentName                    Name of the document.
        //          images                          An array of screenshots.
        //          imageFormat,
        //          jpegCompressionQ..
        //          saveScreenshotCopyToAppFolder   Whether screenshots are also saved locally.
        //          teamLogo                        Logo of the team.
        //          products[]                      Products of the report.
        //          localization                    Texts for the report.
        //          pricesFormat                    Format of the prices.
        //          weightsFormat                   Format of the weights.
        //          useImperialSizes                Whether imperial sizes are used.
        //          sender, recipients,             Mail info.
        //          subject, bodyText

        public SEND_SUMMARY_REPORT_2(SummaryReportMail mail)
        {
            // One attachment per screenshot. mail.images and mail.products must be non-null, and
            // empty arrays send zero entries.
            AttachmentNoName[] typedAttachments = new AttachmentNoName[mail.images.Length];
            for (int i = 0; i < mail.images.Length; i++)
            {
                typedAttachments[i] = new AttachmentNoName(
                    mail.images[i],
                    mail.imageFormat,
                    mail.jpegCompressionQuality);

                // Each screenshot is saved right after encoding, named from a UTC yyyyMMddHHmmss
                // timestamp and the image name. This happens in the constructor, before anything
                // is sent.
                if (mail.saveScreenshotCopyToAppFolder)
                {
                    var extension = mail.imageFormat.ToString().ToLower();
                    var filePath =
                        System.IO.Path.Combine(
                            UnityEngine.Application.persistentDataPath,
                            string.Format("{0:yyyyMMddHHmmss}_{1}.{2}",
                                System.DateTime.UtcNow, mail.images[i].name, extension));
                    System.IO.File.WriteAllBytes(filePath, typedAttachments[i].body);
                }
            }

            SummaryReportProductInfo[] typedProductsInfo = new SummaryReportProductInfo[mail.products.Length];
            for (int i = 0; i < mail.products.Length; i++)
            {
                typedProductsInfo[i] = new SummaryReportProductInfo(mail.products[i]);
            }

            // The logo uses ImageFormat.NoAttachment and quality 0 rather than the mail's format
            // and quality.
            var typedTeamLogo = new AttachmentNoName(mail.teamLogo, ImageFormat.NoAttachment, 0);

            // 10 * 1024 * 1024 = 10,485,760 bytes. This write order is the wire layout, so adding
            // or moving a field needs the same change where it is read. Localization goes last, as
            // JSON from UnityEngine.JsonUtility.
            request = new Packet(ClientOpCode.SEND_SUMMARY_REPORT_2, 10 * 1024 * 1024)
                .WriteText(mail.sender)
                .WriteText(mail.recipients)
                .WriteText(mail.subject)
                .WriteText(mail.bodyText)
                .WriteBoolean(mail.showTitlePage)
                .WriteBoolean(mail.showImagesPage)
                .WriteBoolean(mail.showPricesPage)
                .WriteText(mail.documentName)
                .Write(typedTeamLogo)
                .WriteText(mail.pricesFormat)
                .WriteText(mail.weightsFormat)
                .WriteBoolean(mail.useImperialSizes)
                .WriteArray(typedAttachments)
                .WriteArray(typedProductsInfo)
                .WriteText(UnityEngine.JsonUtility.ToJson(mail.localization));
        }

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
