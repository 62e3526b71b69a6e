using System;
using System.Collections.Generic;
using IxvoNo;
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DataTransfer;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.uGUIForms;
using IxvoNo.Utility;
using UnityEngine;
using UnityExtensions.NodeSystem;
using Root = IxvoNo.Root;

namespace BelnoMex.ReportSender
{
    using UI = IxvoNo.NodeSystem.Nodes.UI;
    using LogHelper = IxvoNo.Common.LogHelper;

    /// <summary>
    /// Utility class for sending data, specifically screenshots and summary reports.
    /// </summary>
    public class ImagesSender : MonoBehaviour
    {
        /// <summary>
        /// set only when the quote URL setting holds recipients during a screenshot send, and
        /// cleared by SendRequestQuote; while set, a finished screenshot send offers the
        /// request-quote dialogue instead of the sent notification.
        /// </summary>
        private SummaryReportMail? requestQuoteData;

        /// <summary>
        /// Opens the screenshot editor and sends the captured camera view.
        /// </summary>
        /// <param name="onExit">Action to be called when exiting the process.</param>
        /// <param name="teamLogoScreenSize">The size of the team logo displayed on the screen.</param>
        public void SendImages(Action onExit, Vector2 teamLogoScreenSize)
        {
            var uiNode = UnityExtensions.NodeSystem.NodesController.GetExistingNode<UI>();
            uiNode.onSetSelectionWidgetsState(false);
            // screenshot mode is on for the whole time the editor is open; both exits turn it off
            // and call onExit before anything else.
            uiNode.onScreenshotModeChanged(true);
            uiNode.ShowForm<ScreenshotEditor>(form => form.Initialize(
                teamLogoScreenSize,
                callbacks =>
                {
                    uiNode.onScreenshotModeChanged(false);
                    onExit();
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                uiNode.UploadImageRequest,
                (data, callbacks) =>
                {
                    uiNode.onScreenshotModeChanged(false);
                    onExit();
                    // the shot is taken after screenshot mode is off; its failure is reported as a
                    // screenshot send, not a quote.
                    Root.Root.CameraController.GetShot(data).Done(tex => { SendCameraView(tex); })
                        .Fail(ex => HandleSendImagesResponse(ex, false));
                    // the form is released right away; sending goes on without it.
                    callbacks.ProcessedAndOpenAnotherForm();
                }), null);
        }

        /// <summary>
        /// Sends a summary report containing a request for a quote.
        /// </summary>
        public void SendRequestQuote()
        {
            if (!requestQuoteData.HasValue)
            {
                LogHelper.Collector.LogError(this, "trying to send request quote, but request data is null");
                return;
            }

            var uiNode = NodesController.GetExistingNode<UI>();
            // the busy flag is cleared by either response handler.
            uiNode.IsPdfBusy = true;
            Send(requestQuoteData.Value, true);

            // cleared as soon as sending starts, so one stored request goes out at most once.
            requestQuoteData = null;
        }

        /// <summary>
        /// Sends a screenshot of the camera view.
        /// </summary>
        /// <param name="tex">The texture of the camera view to be sent.</param>
        private void SendCameraView(Texture2D tex)
        {
            tex.name = "SavedScreen_3D";
            // the app-folder copy is made only when cached TestTools exist and ask for it.
            var saveScreenshotsCopyToAppFolder = Root.Root.LocalCache.Typed.TryLoad(out TestTools testTools)
                                                 && testTools.saveScreenshotsCopyToAppFolder;
            var recipient = NodesController.GetExistingNode<StateNode>().Name;
            // an unnamed document is shown under the localized "here".
            if (string.IsNullOrEmpty(recipient)) recipient = Core_old.GetLocalization().Localize(LocalizationKey.here);

            var screenshotMail = new ScreenshotMail()
            {
                sender = Core_old.GetLocalization().Localize(LocalizationKey.project_id),
                subject = Core_old.GetLocalization().Localize(LocalizationKey.design_sent),
                bodyText = Core_old.GetLocalization().Localize(LocalizationKey.design_sent_to),
                documentName = recipient,
                image = tex,
                imageFormat = Root.Root.ClientConfig.screenshotConfig.imageFormat,
                jpegCompressionQuality = Root.Root.ClientConfig.screenshotConfig.jpegCompressionQuality,
                saveScreenshotCopyToAppFolder = saveScreenshotsCopyToAppFolder
            };

            SendScreenshot(screenshotMail);
        }

        /// <summary>
        /// Sends a screenshot or a summary report via email.
        /// </summary>
        /// <param name="screenshotMail">The screenshot data to be sent.</param>
        private void SendScreenshot(ScreenshotMail screenshotMail)
        {
            // the report copies the screenshot's texts and format; its images, products and pages
            // are filled in later.
            var summaryReportMail = new SummaryReportMail
            {
                sender = screenshotMail.sender,
                subject = screenshotMail.subject,
                bodyText = screenshotMail.bodyText,
                documentName = screenshotMail.documentName,
                imageFormat = screenshotMail.imageFormat,
                jpegCompressionQuality = screenshotMail.jpegCompressionQuality,
                saveScreenshotCopyToAppFolder = screenshotMail.saveScreenshotCopyToAppFolder
            };

            var uiNode = NodesController.GetExistingNode<UI>();
            uiNode.IsPdfBusy = true;
            Root.Root.Profile.SummaryReportSettings.GetActive()
                .Done(summaryReportSettings =>
                {
                    Action<SummaryReportMail.ProductInfo[]> addProductsAction = products => summaryReportMail.products = products;
                    Action<string> setRecipientAction = requestQuoteEmailRecipients =>
                    {
                        if (string.IsNullOrEmpty(requestQuoteEmailRecipients)) return;
                        // SummaryReportMail is a value type, so the quote mail is a separate copy
                        // with its own recipients and texts, taken after images, products and
                        // pages are set; the report being sent keeps the original texts.
                        var requestQuoteMail = summaryReportMail;
                        requestQuoteMail.recipients = requestQuoteEmailRecipients;
                        requestQuoteMail.sender = Core_old.GetLocalization()
                            .Localize(LocalizationKey.request_quote_submitted_by);
                        requestQuoteMail.subject = Core_old.GetLocalization()
                            .Localize(LocalizationKey.request_quote_subject);
                        requestQuoteMail.bodyText = Core_old.GetLocalization()
                            .Localize(LocalizationKey.request_quote_body);
                        requestQuoteData = requestQuoteMail;
                    };

                    // products are counted only when the summary page is shown; otherwise the
                    // report gets none.
                    Dictionary<Guid, ushort> productsList = summaryReportSettings.ShowSummaryPage
                        ? NodesController.GetExistingNode<SceneController>().GetDocumentProductsCount()
                        : new Dictionary<Guid, ushort>();

                    var images = new List<Texture2D>();
                    // the 3D shot, when wanted, is the first image.
                    if (summaryReportSettings.ShowImage3D) images.Add(screenshotMail.image);

                    string projectionsToInclude = null;
                    // a local function, so no projection shot is requested until the projections
                    // setting has been read.
                    List<IPromise> projectionImagePromises() => new List<IPromise>
                    {
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Top),
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Left),
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Right),
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Front),
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Back),
                        AddTopDownViewImageIfNeeded(images, projectionsToInclude, CameraShotType.Bottom)
                    };

                    void sendMail()
                    {
                        // PDF mode sends the full report; otherwise only the single screenshot
                        // goes out.
                        if (summaryReportSettings.PDFModeEnabled) Send(summaryReportMail, false);
                        else Send(screenshotMail, false);
                    }

                    // a failed read is logged and the report still goes ahead with the fallback
                    // below.
                    Root.Root.Data.Settings.Get(SettingPrivateKey.Preferences_PDF_projections_to_include)
                        .Done(_projectionsToInclude => projectionsToInclude = _projectionsToInclude)
                        .Fail(ex => LogHelper.Collector.LogException(ex))
                        .Always(() =>
                        {
                            //If 2D images are not shown, do not include any projections in the PDF.
                            if (!summaryReportSettings.ShowImage2D)
                                projectionsToInclude = "";
                            else if (projectionsToInclude == null)
                                projectionsToInclude = "TLRFB"; // old default for this lost value. 2021.01.15

                            // the grid mode is reset once all projection shots are done, and only
                            // then are product thumbnails fetched.
                            Deferred.All(projectionImagePromises()) //Throw in the pictures
                                .Done(() => NodesController.GetExistingNode<SceneController>().SetManualGridVisibleModeForScreenshot(null))
                                .Then(() => GetProducts(productsList)
                                    .Done(addProductsAction)) //Throw in each of the products and their quantities
                                .Done(() =>
                                {
                                    Root.Root.Profile.GetCurrentTeamLogo().Done(logo => //Throw in the team logo
                                    {
                                        var local = SummaryReportMail.Localization.Default;
                                        local.YourExhibitionDesignTranslation = Core_old.GetLocalization().Localize(LocalizationKey.your_exhibition_design);
                                        local.CostTranslation = Core_old.GetLocalization().Localize(LocalizationKey.cost);
                                        local.ItemTranslation = Core_old.GetLocalization().Localize(LocalizationKey.item);
                                        local.QuantityTranslation = Core_old.GetLocalization().Localize(LocalizationKey.quantity);
                                        local.TotalTranslation = Core_old.GetLocalization().Localize(LocalizationKey.total);
                                        local.WeightTranslation = Core_old.GetLocalization().Localize(LocalizationKey.weight);

                                        summaryReportMail.showTitlePage = summaryReportSettings.ShowTitlePage;
                                        summaryReportMail.showPricesPage = summaryReportSettings.ShowSummaryPage;
                                        // the images page appears when either 2D or 3D images are
                                        // enabled.
                                        summaryReportMail.showImagesPage = summaryReportSettings.ShowImage2D | summaryReportSettings.ShowImage3D;
                                        summaryReportMail.teamLogo = logo;
                                        summaryReportMail.pricesFormat = summaryReportSettings.PricesFormat;
                                        summaryReportMail.weightsFormat = summaryReportSettings.WeightsFormat;
                                        // imperial sizes follow the scene's unit; only Feet
                                        // counts.
                                        summaryReportMail.useImperialSizes = Core.MetaController.GetMeasurementUnit() ==
                                                                             BelnoMex.Common.MeasurementUnits.Feet;
                                        summaryReportMail.images = images.ToArray();
                                        summaryReportMail.localization = local;

                                        // the mail goes out whether or not the quote URL can be
                                        // read; the recipient step is chained ahead of it so the
                                        // quote data is ready when the response arrives.
                                        Root.Root.Data.Settings.Get(SettingPrivateKey.Request_Quote_URL)
                                            .Done(setRecipientAction)
                                            .Always(sendMail);
                                    }).Fail(ex => HandleSendImagesResponse(ex, false));
                                })
                                .Fail(ex => HandleSendImagesResponse(ex, false));
                        });
                }).Fail(ex => HandleSendImagesResponse(ex, false));
        }

        /// <summary>
        /// Initiates the sending of a screenshot asynchronously.
        /// </summary>
        /// <param name="mail">The screenshot mail object containing the screenshot and associated metadata.</param>
        private void Send(ScreenshotMail mail, bool isRequestQuote)
        {
            // success and failure both clear the busy flag in the response handlers.
            Root.Root.Data.MailSender.SendScreenshot(mail)
                .Done(() => HandleSendImagesResponse(isRequestQuote))
                .Fail(ex => HandleSendImagesResponse(ex, isRequestQuote));
        }

        /// <summary>
        /// Initiates the sending of a summary report asynchronously.
        /// </summary>
        /// <param name="mail">The summary report mail object containing the report data and attachments.</param>
        private void Send(SummaryReportMail mail, bool isRequestQuote)
        {
            Root.Root.Data.MailSender.SendSummaryReport(mail)
                .Done(() => HandleSendImagesResponse(isRequestQuote))
                .Fail(ex => HandleSendImagesResponse(ex, isRequestQuote));
        }

        /// <summary>
        /// Handles the response after sending images.
        /// </summary>
        /// <param name="isRequestQuoteResult">Indicates whether the response is for a request quote.</param>
        private void HandleSendImagesResponse(bool isRequestQuoteResult)
        {
            var uiNode = UnityExtensions.NodeSystem.NodesController.GetExistingNode<UI>();
            uiNode.IsPdfBusy = false;

            // a quote send ends here, with no notification.
            if (isRequestQuoteResult)
                return;

            // a screenshot send that stored quote data opens the request-quote dialogue instead of
            // the sent notification.
            if (requestQuoteData != null)
            {
                uiNode.ExecuteOnFormWhenItAppears<Document>(documentForm => documentForm.ShowRequestQuoteDialogue());
                return;
            }

            string email = Root.Root.Profile.CurrentUserInfo.Value.eMail;
            uiNode.ExecuteOnFormWhenItAppears<PopupMessage>(
                msgForm => msgForm.ShowNotification(LocalizationKey.images_have_been_sent_to_email, email));
        }

        /// <summary>
        /// Handles the response after sending images, including errors.
        /// </summary>
        /// <param name="ex">The exception that occurred during the sending process.</param>
        /// <param name="isRequestQuoteResult">Indicates whether the response is for a request quote.</param>
        private void HandleSendImagesResponse(Exception ex, bool isRequestQuoteResult)
        {
            var uiNode = UnityExtensions.NodeSystem.NodesController.GetExistingNode<UI>();
            uiNode.IsPdfBusy = false;
            // a lost connection gets its own error; anything else is logged and shown as an
            // internal error.
            if (ex is DisconnectException)
                uiNode.ExecuteOnFormWhenItAppears<PopupMessage>(
                    msgForm => msgForm.ShowError(ServerError.NoConnection));
            else
            {
                Debug.LogError("error sending screenshot: " + ex.Message);
                uiNode.ShowMessage(ServerError.Internal);
            }
        }

        /// <summary>
        /// Adds a top-down view image to the list of images if it is needed.
        /// </summary>
        /// <param name="imagesList">The list of images to which the top-down view image will be added.</param>
        /// <param name="imagesToAdd">A string representing the images to be added.</param>
        /// <param name="projectionType">The type of projection for the top-down view image.</param>
        /// <returns>A Promise representing the asynchronous operation.</returns>
        private IPromise AddTopDownViewImageIfNeeded(List<Texture2D> imagesList, string imagesToAdd,
            CameraShotType projectionType)
        {
            // the first letter of the projection; Bottom takes 'd' (down), as Back has 'b'
            char projectTypeChar = projectionType == CameraShotType.Bottom ? 'd' : projectionType.ToString().ToLower()[0];
            // the match ignores case; null or empty adds nothing. Example: "TLRFB" requests Top,
            // Left, Right, Front and Back; Bottom needs 'd'.
            if (imagesToAdd != null && imagesToAdd.ToLower().IndexOf(projectTypeChar) >= 0)
                return GetImage(projectionType).Done(img => imagesList.Add(img));
            return new Deferred().Resolve();
        }

        /// <summary>
        /// Asynchronously retrieves an image based on the specified projection type.
        /// </summary>
        /// <param name="projectionType">The type of projection for which the image is required.</param>
        /// <returns>A Promise representing the asynchronous operation that returns the retrieved image as a Texture2D object.</returns>
        private static IPromise<Texture2D> GetImage(CameraShotType projectionType)
        {
            // shoots one projection with the user's artboard overlay; the texture is named after
            // the projection, e.g. SavedScreen_Top.
            Deferred<Texture2D> imagePromise = new Deferred<Texture2D>();
            var currentUserId = Root.Root.Profile.CurrentUserInfo.Value.id;
            var artboardStateRequest = new Deferred<string>();
            Root.Root.Data.Users.GetMetaData(currentUserId, UserMetaDataKey.ArtboardState)
                .Done(json => artboardStateRequest.Resolve(json))
                .Fail(ex => { if (ex is NotFoundException) artboardStateRequest.Resolve(null); else artboardStateRequest.Reject(ex); });
            artboardStateRequest
                .Done(artboardStateJson =>
                {
                    var artboardState = (ArtboardState)artboardStateJson;
                    // only elements on the MouseButtonsCanvas layer go into the overlay.
                    var overlay = artboardState.GetElements().FindAll(x => x.layer == ArtboardElement.Layer.MouseButtonsCanvas);
                    var promise = Root.Root.CameraController.GetShot(
                        new CameraShotSettings
                        {
                            projectionType = projectionType,
                            overlay = overlay,
                            setUIScreenshotMode = true
                        }
                        );
                    promise
                        .Done(texture =>
                        {
                            texture.name = string.Format("SavedScreen_{0}", projectionType);
                            imagePromise.Resolve(texture);
                        })
                        .Fail(ex => imagePromise.Reject(ex));
                })
                .Fail(ex => imagePromise.Reject(ex));
            return imagePromise;
        }

        /// <summary>
        /// Retrieves product information asynchronously.
        /// </summary>
        /// <param name="productsList">A dictionary containing product IDs and their corresponding quantities.</param>
        /// <returns>A promise that resolves to an array of ProductInfo containing the retrieved product information.</returns>
        private IPromise<SummaryReportMail.ProductInfo[]> GetProducts(Dictionary<Guid, ushort> productsList)
        {
            // each product is added once its thumbnail settles; a failed thumbnail is logged and
            // leaves the product without an icon, so no product is lost. The output follows
            // thumbnail completion, not dictionary order.
            List<SummaryReportMail.ProductInfo> output = new List<SummaryReportMail.ProductInfo>();
            List<IPromise> thumbnailPromise = new List<IPromise>();
            foreach (var productsPair in productsList)
            {
                SummaryReportMail.ProductInfo product = new SummaryReportMail.ProductInfo { id = productsPair.Key, quantity = productsPair.Value };
                IPromise<Texture2D> thumbnail = Core_old.GetProductsBank().GetProductThumbnail(product.id);
                thumbnail.Done(texture => product.icon = texture);
                thumbnail.Fail(ex => LogHelper.Collector.LogException(ex));
                Deferred added = new Deferred();
                thumbnail.Always(() => { output.Add(product); added.Resolve(); });
                thumbnailPromise.Add(added);
            }

            Deferred<SummaryReportMail.ProductInfo[]> result = Deferred<SummaryReportMail.ProductInfo[]>.GetFromPool();
            Deferred.All(thumbnailPromise).Done(() => result.Resolve(output.ToArray()));
            return result;
        }
    }
}
