/*
 * Hands out the program's services through static accessors. Each service is created on first
 * request and cached in a static field. Component services are added to a single holder GameObject
 * kept across scene loads. Get tests them with Unity's bool conversion, so a destroyed component
 * is replaced on the next call. The products bank and the report controller are cached with a
 * plain null check, so once made they are never replaced. The UI root and the document state come
 * from NodesController. Configuration is looked up in Root's local resources on every call.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Products;
using IxvoNo.Network;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.RootInterfaces;
using UnityEngine;
using UnityExtensions.NodeSystem;
using Object = UnityEngine.Object;

namespace IxvoNo
{
    /// <summary>
    /// the old static service locator: each service created on first use; the isolated modules (InputSystem, FontsProvider,
    /// UIController) are created again when they were destroyed
    /// </summary>
    public static class Core_old
    {
        /// <summary>
        /// Created by the first Add call; every component service lives on it.
        /// </summary>
        private static GameObject holder;
        private static Localization.Localization localization;
        private static LogKeeper logKeeper;
        private static IProductsBank productsBank;
        private static ValueAnimator.ValueAnimator valueAnimator;
        private static ApplicationUpdater applicationUpdater;
        private static BusyStatesAggregator busyStatesAggregator;
        private static WebDownloader webDownloader;
        private static IProductReportInfoController productReportInfoController;
        private static IInputSystem inputSystem;
        private static IFontsProvider fontsProvider;
        private static IUIController uiController;

        public static Common.Configuration GetConfiguration() => Root.Root.LocalResources.GetScriptableObject<Common.Configuration>();

        public static RootInterfaces.ILocalization GetLocalization() => Get(ref localization);

        public static ILogKeeper GetLogKeeper() => Get(ref logKeeper);

        public static IUIRoot GetUIRoot() => NodesController.GetExistingNodeOrCreateNew<NodeSystem.Nodes.UI>();

        public static StateNode GetDocumentState() => NodesController.GetExistingNodeOrCreateNew<StateNode>();

        /// <summary>
        /// The ?? test on an interface-typed field ignores Unity's destroyed state, so a destroyed
        /// bank would still be returned.
        /// </summary>
        public static IProductsBank GetProductsBank() => productsBank ?? (productsBank = Add<ProductsBank.LocalProductsBank>());

        public static IValueAnimator GetValueAnimator() => Get(ref valueAnimator);

        public static IApplicationUpdater GetApplicationUpdater() => Get(ref applicationUpdater);

        public static IBusyStatesAggregator GetBusyStatesAggregator() => Get(ref busyStatesAggregator);

        public static IWebDownloader GetWebDownloader() => Get(ref webDownloader);

        /// <summary>
        /// A plain object, not a component, so it is constructed with new rather than added to the
        /// holder.
        /// </summary>
        public static IProductReportInfoController GetProductReportInfoController() =>
            productReportInfoController ?? (productReportInfoController = new ProductReportInfoController());

        /// <summary>
        /// the document's latest revision; a document without revisions yet gets an empty default one
        /// </summary>
        public static IPromise<DocumentRevisionInfo> GetRevisionByDocId(Guid documentId)
        {
            // Wraps the data layer's promise in a new Deferred so that a not-found failure can
            // become a success.
            var deferred = new Deferred<DocumentRevisionInfo>();
            Root.Root.Data.Documents.GetRevisionByDocumentId(documentId)
                .Done(revision => deferred.Resolve(revision))
                .Fail(ex =>
                {
                    // Only NotFoundException is turned into a result. The default revision gets a
                    // fresh id, an empty author Guid and an empty RevisionData serialized into it;
                    // any other failure passes through unchanged.
                    if (ex is NotFoundException)
                        deferred.Resolve(new DocumentRevisionInfo(Guid.NewGuid(), Guid.Empty, new RevisionData()) { isDefaultRevision = true });
                    else
                        deferred.Reject(ex);
                });
            return deferred;
        }

        /// <summary>
        /// IsAlive is asked of the cached instance. When it is false, a new one is fetched from
        /// Root's local resources and stored.
        /// </summary>
        public static IInputSystem InputSystem =>
            inputSystem != null && inputSystem.IsAlive ? inputSystem : inputSystem = Root.Root.LocalResources.GetInstance<Isolated.InputSystem.InputSystem>();

        public static IFontsProvider FontsProvider =>
            fontsProvider != null && fontsProvider.IsAlive ? fontsProvider : fontsProvider = Root.Root.LocalResources.GetScriptableObject<Isolated.FontsProvider.FontsProvider>();

        public static IUIController UIController =>
            uiController != null && uiController.IsAlive ? uiController : uiController = Root.Root.LocalResources.GetInstance<Isolated.UI.UIController>();

        /// <summary>
        /// When the field is null or destroyed, Add makes a new component, and the ref writes it
        /// back into the caller's static field.
        /// </summary>
        private static T Get<T>(ref T service) where T : Component
        {
            return service ? service : service = Add<T>();
        }

        private static T Add<T>() where T : Component
        {
            // This is also true when the holder was destroyed, which destroys its components too.
            // The Get calls then rebuild them on the new holder.
            if (!holder)
            {
                holder = new GameObject(nameof(Core_old));
                Object.DontDestroyOnLoad(holder);
            }
            return holder.AddComponent<T>();
        }
    }
}
