/*
 * Paints user and predefined artboard elements onto one or more banner surfaces of a product, and
 * keeps that composition in the option's string value. Each BannerInfo entry in BannersInfo is
 * paired with a private Banner, keyed by the entry itself, the first time any API call touches it.
 * A Banner owns a cloned material and builds an ImageCombiner when there is something to draw or
 * the editor is open. Once editing stops it bakes the result into a Texture2D, and it copies every
 * texture it assigns to its mirrors. Scale and material changes recompute the artboard resolution
 * and rebuild the combiner. GetValue and SetValue map banners to packs by renderer name and
 * material index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Links;
using IxvoNo.Root;
using IxvoNo.Utility;
using IxvoNo.Common.Serialization;
using BelnoMex.ImageTools;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.SceneControllers
{
    public class ProductControllerOptionBannerMulti : ProductControllerOptionBase, Interfaces.Products.Options.IArtboard
    {
        /// <summary>
        /// Inspector configuration for one paintable surface: which renderer material slot receives
        /// the composite, its base artboard size, which product scale axis stretches each
        /// dimension, the optional UI button that selects it, and extras that follow its texture.
        /// </summary>
        [Serializable]
        public class BannerInfo
        {
            public enum ScaleMode : byte
            {
                None        = 0,
                AxisX       = 1,
                AxisY       = 2,
                AxisZ       = 4,
                HypotenuseXZ= 5 //x=1|z=4
            }

            public Renderer bannerRenderer;
            public int materialIndex;
            public bool keepTransparency;
            /// <summary>
            /// Base size in pixels before scaling. CalculateArtboardResolution multiplies each
            /// component by the axis chosen in ArtboardWidthScaledWith or ArtboardHeightScaledWith
            /// and truncates the result to int.
            /// </summary>
            public Vector2 artboardResolution;
            public ScaleMode ArtboardWidthScaledWith;
            public ScaleMode ArtboardHeightScaledWith;

            public Canvas buttonCanvas;
            /// <summary>
            /// Its transform serves as the banner's position and facing for GetBannerCenter,
            /// GetBannerRotation and DotProductFromBannerNormalToPosition. Clicking it reports this
            /// entry's list index through the activator callback.
            /// </summary>
            public Button activator;

            /// <summary>
            /// Entries with a texture become fixed elements listed before user elements; entries
            /// without a texture are skipped.
            /// </summary>
            public List<ImageEditorElementForPrefab> predefinedElements;
            
            public List<BannerArtboardImageMirror> mirrors;

            /// <summary>
            /// Edges that shrink the viewable area while their linked switchable part is hidden.
            /// </summary>
            public List<BannerOptionalPart> optionalParts;
        }

        /// <summary>
        /// An edge strip of partSize pixels that is removed from the viewable area while the linked
        /// product option reports its part as hidden.
        /// </summary>
        [Serializable]
        public class BannerOptionalPart
        {
            public PlaneSide partSide;
            public int partSize;

            public LinkToProductOption linkToProductOption;
        }
        
        public enum PlaneSide : byte
        {
            Left    = 1,
            Right   = 2,
            Bottom  = 3,
            Top     = 4
        }

        /// <summary>
        /// Another renderer material slot that shows a copy of the banner texture, optionally
        /// downscaled and optionally blanked while the artboard editor is open.
        /// </summary>
        [Serializable]
        public class BannerArtboardImageMirror
        {
            [SerializeField]
            private Renderer renderer;
            [SerializeField]
            private int materialIndex;
            [SerializeField]
            private string textureName;
            [SerializeField]
            private bool updateWhileEditing;
            [SerializeField]
            private bool decreaseResolution = true;

            /// <summary>
            /// Clone of the mirror's material slot, created on the first ApplyTexture and reused
            /// afterwards.
            /// </summary>
            private Material uniqueInstance;

            public void ApplyTexture(Texture tex, bool editInProgress)
            {
                if (uniqueInstance == null)
                {
                    // renderer.materials hands back an array, so the slot is replaced in that
                    // array and the whole array is assigned back for the renderer to use the
                    // clone.
                    var materials = renderer.materials;
                    uniqueInstance = UnityEngine.Object.Instantiate(materials[materialIndex]);
                    materials[materialIndex] = uniqueInstance;
                    renderer.materials = materials;
                }

                if (decreaseResolution && tex != null)
                {
                    // The target is the source size divided by 64, so a 1024x512 texture becomes
                    // 16x8, with transparency dropped.
                    var task = new ProcessTask
                    {
                        targetResolution = new Vector2(tex.width, tex.height) / 64f,
                        withTransparency = false
                    };
                    tex = Processor.Process(tex, task);
                }

                // While the live editor image is shown, mirrors not flagged updateWhileEditing get
                // a null texture until the baked result arrives.
                if (editInProgress && !updateWhileEditing)
                {
                    tex = null;
                }

                uniqueInstance.SetTexture(textureName, tex);
            }
        }

        /// <summary>
        /// Runtime state for one BannerInfo: the cloned banner material, the original background
        /// texture, fixed and user elements, and the ImageCombiner that composes them while drawing
        /// or editing.
        /// </summary>
        private class Banner
        {
            private Material bannerMaterial;
            private Texture backgroundTexture;
            private bool keepTransparency;
            private List<ArtboardElement> detailsFromUser;
            private List<ArtboardElement> detailsPredefined;
            private ImageCombiner imageCombiner;
            private Vector2Int artboardResolution;
            private bool artboardEditorActivatedStatus;
            /// <summary>
            /// Token of the latest DrawMe call. An earlier call's completion callback compares
            /// against it and does nothing once a newer draw has started.
            /// </summary>
            private Guid currentDrawMeCallID;
            /// <summary>
            /// Last baked composite, destroyed when the next bake replaces it.
            /// </summary>
            private Texture2D previousImage;
            private List<BannerArtboardImageMirror> mirrors;
            private List<BannerOptionalPart> optionalParts;
            private IProduct product;

            /// <summary>
            /// Only prepares the material, resolution and predefined elements. Nothing is drawn
            /// until a later call reaches DrawMe.
            /// </summary>
            public Banner(BannerInfo bannerInfo, Vector3 artboardsScale, IProduct product)
            {
                keepTransparency = bannerInfo.keepTransparency;
                PrepareMaterial(bannerInfo);
                CalculateArtboardResolution(bannerInfo, artboardsScale);

                if (bannerInfo.predefinedElements != null)
                {
                    detailsPredefined = new List<ArtboardElement>();
                    bannerInfo.predefinedElements.ForEach(x =>
                    {
                        if (x.Texture)
                        {
                            // Each texture is wrapped as an image and cached locally, so the
                            // element can refer to it by id.
                            var image = DTS.Image.Create(x.Texture);
                            Root.Root.Data.Images.CacheLocal(image);
                            // orderInLayer takes the count before adding, so kept entries number
                            // 0, 1, 2 in list order even when entries without a texture are
                            // skipped between them.
                            var element = new ArtboardElement
                            {
                                textureId = image.id,
                                position = x.AnchoredPosition,
                                rotation = x.RotationAngle,
                                size = x.SizeDelta,
                                layer = default(ArtboardElement.Layer),
                                orderInLayer = detailsPredefined.Count
                            };
                            detailsPredefined.Add(element);
                        }
                    });
                }

                mirrors = bannerInfo.mirrors;
                optionalParts = bannerInfo.optionalParts;
                this.product = product;
            }

            /// <summary>
            /// With additive true the details are appended to the user elements; with false they
            /// replace them, so SetDetails(null, false) clears them. The redraw keeps any existing
            /// combiner.
            /// </summary>
            public void SetDetails(List<ArtboardElement> details, bool additive)
            {
                if (detailsFromUser == null)
                {
                    detailsFromUser = new List<ArtboardElement>();
                }
                if (!additive)
                {
                    detailsFromUser.Clear();
                }
                if (details != null)
                {
                    detailsFromUser.AddRange(details);
                }
                DrawMe(false);
            }

            /// <summary>
            /// Redraws only on a real change. A banner starts inactive, so a first call with false
            /// does nothing.
            /// </summary>
            public void SetArtboardEditorActivatedStatus(bool activated)
            {
                if (artboardEditorActivatedStatus != activated)
                {
                    artboardEditorActivatedStatus = activated;
                    DrawMe(false);
                }
            }

            /// <summary>
            /// Called after the renderer's material slot was swapped. It clones the new material,
            /// rereads its background and redraws with a fresh combiner, because the size or
            /// background may differ.
            /// </summary>
            public void MaterialChanged(BannerInfo bannerInfo, Vector3 artboardsScale)
            {
                PrepareMaterial(bannerInfo);
                CalculateArtboardResolution(bannerInfo, artboardsScale);
                DrawMe(true);
            }

            public void ScaleChanged(BannerInfo bannerInfo, Vector3 artboardsScale)
            {
                CalculateArtboardResolution(bannerInfo, artboardsScale);
                DrawMe(true);
            }

            private void PrepareMaterial(BannerInfo bannerInfo)
            {
                var materials = bannerInfo.bannerRenderer.materials;
                bannerMaterial = UnityEngine.Object.Instantiate(materials[bannerInfo.materialIndex]);
                materials[bannerInfo.materialIndex] = bannerMaterial;
                bannerInfo.bannerRenderer.materials = materials;
                // Captured before any composite is assigned, so it holds the material's own
                // texture. It serves as the background under every composition and as the fallback
                // when nothing is drawn.
                backgroundTexture = bannerMaterial.mainTexture;
                // Offset and tiling are reset to identity, which maps the composite onto the
                // surface's full UV range.
                bannerMaterial.mainTextureOffset = Vector2.zero;
                bannerMaterial.mainTextureScale = Vector2.one;
            }

            /// <summary>
            /// Example: a base of (512, 256) with width on AxisX and height on None at scale (2, 1,
            /// 1) gives 1024x256. Each dimension is at least 2, so a zero scale still yields 2.
            /// </summary>
            private void CalculateArtboardResolution(BannerInfo bannerInfo, Vector3 scale)
            {
                var width = Scale(bannerInfo.artboardResolution.x, bannerInfo.ArtboardWidthScaledWith, scale);
                var height = Scale(bannerInfo.artboardResolution.y, bannerInfo.ArtboardHeightScaledWith, scale);
                artboardResolution = new Vector2Int(Mathf.Max(2, width), Mathf.Max(2, height));
            }

            private static int Scale(float origin, BannerInfo.ScaleMode scaler, Vector3 scale)
            {
                switch (scaler)
                {
                    case BannerInfo.ScaleMode.AxisX:
                        return (int)(origin * scale.x);
                    case BannerInfo.ScaleMode.AxisY:
                        return (int)(origin * scale.y);
                    case BannerInfo.ScaleMode.AxisZ:
                        return (int)(origin * scale.z);
                    case BannerInfo.ScaleMode.HypotenuseXZ:
                        // The factor is the XZ diagonal over the unit diagonal: scale (2, 1, 2)
                        // gives 2.83 / 1.41 = 2, and scale (1, 1, 1) gives 1.
                        return (int)(origin * (new Vector2(scale.x, scale.z).magnitude / Vector2.one.magnitude));
                    default:
                        // None, and any value outside the listed cases, leaves the base size
                        // unscaled apart from truncation.
                        return (int)origin;
                }
            }

            /// <summary>
            /// Shows a live combiner image while editing or while any element exists, and otherwise
            /// the bare background. A pass that ends with the editor closed bakes the combiner
            /// output into a Texture2D and frees the combiner, so an idle banner holds only the
            /// baked texture.
            /// </summary>
            private void DrawMe(bool destroyOldImageCombiner)
            {
                // Each call gets a new id; only the callback from the latest call may bake.
                var myId = Guid.NewGuid();
                currentDrawMeCallID = myId;

                // A forced rebuild is requested when the resolution or background may have
                // changed, because an existing combiner keeps the size it was built with.
                if (destroyOldImageCombiner && imageCombiner != null)
                {
                    imageCombiner.Destroy();
                    imageCombiner = null;
                }

                var details = GetCombinedDetails();
                // An open editor keeps a combiner alive even when there are no elements.
                if (artboardEditorActivatedStatus || (details != null && details.Count > 0))
                {
                    if (imageCombiner == null)
                    {
                        imageCombiner = new ImageCombiner(GetArtboardSize().FullImageResolution, ImageCombiner.CombineMode.ArtboardSurface);
                        // The live image is shown at once with editInProgress true, which mirrors
                        // without updateWhileEditing turn into a null texture.
                        SetTexture(imageCombiner.CombinedImage, true);
                    }
                    imageCombiner.Update(backgroundTexture, details, artboardEditorActivatedStatus, () =>
                    {
                        // Bakes only if no newer DrawMe began, the editor is closed and the
                        // combiner was not discarded meanwhile. While editing, the live image
                        // stays in place.
                        if (myId == currentDrawMeCallID && !artboardEditorActivatedStatus && imageCombiner != null)
                        {
                            if (previousImage)
                            {
                                UnityEngine.Object.Destroy(previousImage);
                            }
                            previousImage = imageCombiner.CombinedImageAsTexture2D(keepTransparency);
                            SetTexture(previousImage, false);
                            imageCombiner.Destroy();
                            imageCombiner = null;
                        }
                    });
                    return;
                }

                // With nothing to draw, any combiner is dropped and the original background is
                // restored on the banner and its mirrors.
                if (imageCombiner != null)
                {
                    imageCombiner.Destroy();
                    imageCombiner = null;
                }
                SetTexture(backgroundTexture, false);
            }

            private void SetTexture(Texture tex, bool editInProgress)
            {
                bannerMaterial.mainTexture = tex;
                if (mirrors != null)
                {
                    foreach (var mirror in mirrors)
                    {
                        mirror.ApplyTexture(tex, editInProgress);
                    }
                }
            }

            /// <summary>
            /// Predefined elements come first, then user elements. When one side is null the other
            /// list itself is returned, not a copy; both null gives null.
            /// </summary>
            private List<ArtboardElement> GetCombinedDetails()
            {
                if (detailsFromUser == null)
                {
                    return detailsPredefined;
                }
                if (detailsPredefined == null)
                {
                    return detailsFromUser;
                }
                var combined = new List<ArtboardElement>();
                combined.AddRange(detailsPredefined);
                combined.AddRange(detailsFromUser);
                return combined;
            }

            /// <summary>
            /// Returns a copy of the user elements only, or null if SetDetails was never called.
            /// Predefined elements are excluded, so they never enter the saved value.
            /// </summary>
            public List<ArtboardElement> GetDetails()
            {
                if (detailsFromUser != null)
                {
                    return new List<ArtboardElement>(detailsFromUser);
                }
                return null;
            }

            public ArtboardSize GetArtboardSize()
            {
                return new ArtboardSize
                {
                    FullImageResolution = artboardResolution,
                    ViewableArea = GetViewableArea(artboardResolution)
                };
            }

            /// <summary>
            /// Starts as the full image and shrinks for each optional part whose option is
            /// switchable and reports the part hidden; a linked option that is not ISwitchablePart
            /// counts as visible. Example: 1000x500 with a hidden Left part of 100 gives x from 100
            /// to 1000, a width of 900.
            /// </summary>
            private RectInt GetViewableArea(Vector2Int fullSize)
            {
                var area = new RectInt(Vector2Int.zero, fullSize);
                if (optionalParts != null)
                {
                    foreach (var part in optionalParts)
                    {
                        var partVisible = true;
                        var switchable = product.GetOption(part.linkToProductOption) as ISwitchablePart;
                        if (switchable != null)
                        {
                            partVisible = switchable.GetPartState().Value;
                        }
                        if (partVisible)
                        {
                            continue;
                        }
                        switch (part.partSide)
                        {
                            case PlaneSide.Left:
                                area.xMin += part.partSize;
                                break;
                            case PlaneSide.Right:
                                area.xMax -= part.partSize;
                                break;
                            case PlaneSide.Bottom:
                                area.yMin += part.partSize;
                                break;
                            case PlaneSide.Top:
                                area.yMax -= part.partSize;
                                break;
                        }
                    }
                }
                return area;
            }
        }

        /// <summary>
        /// The list indexes are the bannerIndex values used by the public API and the activator
        /// callback.
        /// </summary>
        public List<BannerInfo> BannersInfo;

        /// <summary>
        /// Last scale passed to ProductScaleChanged. It starts as Vector3.zero, so a banner created
        /// before the first scale change computes any axis-scaled dimension as 0, clamped to 2,
        /// until ScaleChanged runs.
        /// </summary>
        private Vector3 artboardsScale;
        
        /// <summary>
        /// Banners created on demand by CreateBannerIfNotExists, keyed by BannerInfo reference.
        /// </summary>
        private Dictionary<BannerInfo, Banner>  banners = new Dictionary<BannerInfo, Banner>();
        /// <summary>
        /// Never null after Start, because a null callback is replaced by a no-op.
        /// </summary>
        private Action<int> bannerActivator;

        //setup
        private void Start()
        {
            for (var i = 0; i < BannersInfo.Count; i++)
            {
                // Copies the loop counter so each button's closure reports its own index.
                var index = i;
                var item = BannersInfo[index];
                if (item.activator)
                {
                    item.activator.onClick.AddListener(() =>
                    {
                        bannerActivator(index);
                    });
                }

                if (item.buttonCanvas)
                {
                    item.buttonCanvas.sortingOrder = 2;
                }
            }
            
            // Hides the buttons that have a canvas and installs a no-op callback, so clicks before
            // a real callback is set do nothing.
            SetBannerActivatorCallback(null, null);
        }

        private void CreateBannerIfNotExists(BannerInfo bannerInfo)
        {
            // Ignores BannerInfo objects not in the list, so callers check banners afterwards
            // instead of assuming an entry exists.
            if(!BannersInfo.Contains(bannerInfo))
            {
                return;
            }
            if (!banners.ContainsKey(bannerInfo))
            {
                banners.Add(bannerInfo, new Banner(bannerInfo, artboardsScale, Product));
            }
        }
        
        
        //api

        public void SetBannerActivatorCallback(Action<int> activator, Action<Canvas> onCanvasNeedsCamera)
        {
            // Entries that have both a button and a canvas show the button only while a callback
            // is set. onCanvasNeedsCamera is then invoked for each such canvas, so it must be
            // non-null whenever activator is.
            BannersInfo.ForEach(x =>
            {
                if (x.activator && x.buttonCanvas)
                {
                    x.activator.gameObject.SetActive(activator != null);
                    if (activator != null)
                    {
                        onCanvasNeedsCamera(x.buttonCanvas);
                    }
                }
            });
            
            
            if (activator == null)
            {
                bannerActivator = x => { };
            }
            else
            {
                bannerActivator = activator;
            }
        }

        /// <summary>
        /// Uses the activator button's world position. Returns null when the index is at or past
        /// the count (logged) or the entry has no activator.
        /// </summary>
        public Vector3? GetBannerCenter(int bannerIndex)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return null;
            }
            
            var bannerInfo = BannersInfo[bannerIndex];
            
            if (!bannerInfo.activator)
            {
                return null;
            }
            return bannerInfo.activator.transform.position;
        }

        public Quaternion? GetBannerRotation(int bannerIndex)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return null;
            }
            
            var bannerInfo = BannersInfo[bannerIndex];
            
            if (!bannerInfo.activator)
            {
                return null;
            }
            
            return bannerInfo.activator.transform.rotation;
        }

        public int BannersCount => BannersInfo.Count;

        /// <summary>
        /// Returns the cosine between the banner's front (the activator's negative forward) and the
        /// direction to the camera: 1 straight in front, 0 edge-on, -1 behind. Returns null when
        /// there is no activator or the renderer is inactive in the hierarchy.
        /// </summary>
        public float? DotProductFromBannerNormalToPosition(int bannerIndex, Vector3 worldCameraPosition)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return null;
            }

            var bannerInfo = BannersInfo[bannerIndex];

            if (bannerInfo.activator != null && bannerInfo.bannerRenderer.gameObject.activeInHierarchy == true)
            {
                var frontDir = -bannerInfo.activator.transform.forward;
                var cameraOffsetFromBannerCenterNormal =
                    (worldCameraPosition - bannerInfo.activator.transform.position).normalized;

                return Vector3.Dot(frontDir, cameraOffsetFromBannerCenterNormal);
            }

            return null;
        }
        
        /// <summary>
        /// Creates the banner on first use, then replaces or appends its user elements and redraws.
        /// </summary>
        public void SetDetails(int bannerIndex, List<ArtboardElement> details, bool additive)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return;
            }
            var bannerInfo = BannersInfo[bannerIndex];
            
            CreateBannerIfNotExists(bannerInfo);
            
            if(banners.ContainsKey(bannerInfo))
            {
                banners[bannerInfo].SetDetails(details, additive);
            }
        }

        /// <summary>
        /// null closes the editor on every banner; an index opens it only on that banner and closes
        /// it on the rest. All banners are created as a side effect.
        /// </summary>
        public void SetActiveArtboard(int? bannerIndex)
        {
            for (var i = 0; i < BannersInfo.Count; i++)
            {
                var bannerInfo = BannersInfo[i];
                CreateBannerIfNotExists(bannerInfo);
                if(banners.ContainsKey(bannerInfo))
                {
                    banners[bannerInfo].SetArtboardEditorActivatedStatus(bannerIndex.HasValue && bannerIndex.Value == i);
                }
            }
        }

        /// <summary>
        /// An out-of-range index returns an empty list, while a banner never given details returns
        /// null.
        /// </summary>
        public List<ArtboardElement> GetDetails(int bannerIndex)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return new List<ArtboardElement>();
            }
            var bannerInfo = BannersInfo[bannerIndex];
            
            CreateBannerIfNotExists(bannerInfo);
            if(!banners.ContainsKey(bannerInfo))
            {
                return null;
            }
            return banners[bannerInfo].GetDetails();
        }

        public ArtboardSize GetArtboardSize(int bannerIndex)
        {
            if (BannersInfo.Count <= bannerIndex)
            {
                Debug.LogError("there's no banner with index " + bannerIndex + " on product " + gameObject.name);
                return ArtboardSize.Default;
            }
            var bannerInfo = BannersInfo[bannerIndex];
            
            CreateBannerIfNotExists(bannerInfo);
            if(!banners.ContainsKey(bannerInfo))
            {
                return ArtboardSize.Default;
            }
            return banners[bannerInfo].GetArtboardSize();
        }

        /// <summary>
        /// Only entries matching both the renderer and the slot are rebuilt. The entries come from
        /// BannersInfo, so CreateBannerIfNotExists always creates or finds their banner here.
        /// </summary>
        public void MaterialChanged(Renderer targetRenderer, int materialIndex)
        {
            for (int i = 0; i < BannersInfo.Count; i++)
            {
                var banner = BannersInfo[i];
                if (banner.bannerRenderer == targetRenderer && banner.materialIndex == materialIndex)
                {
                    CreateBannerIfNotExists(banner);
                    banners[banner].MaterialChanged(banner, artboardsScale);
                }
            }
        }

        /// <summary>
        /// Stores the new scale and rebuilds every banner, creating any that are missing, so each
        /// resolution follows the new scale.
        /// </summary>
        public override void ProductScaleChanged(Vector3 newScale)
        {
            base.ProductScaleChanged(newScale);
            var axisUsed = AxisUsed.None;
            if (!Mathf.Approximately(artboardsScale.x, newScale.x))
            {
                axisUsed |= AxisUsed.X;
            }
            if (!Mathf.Approximately(artboardsScale.y, newScale.y))
            {
                axisUsed |= AxisUsed.Y;
            }
            if (!Mathf.Approximately(artboardsScale.z, newScale.z))
            {
                axisUsed |= AxisUsed.Z;
            }
            artboardsScale = newScale;
            
            for (var i = 0; i < BannersInfo.Count; i++)
            {
                var banner = BannersInfo[i];
                CreateBannerIfNotExists(banner);
                banners[banner].ScaleChanged(banner, artboardsScale);
            }
        }


        /// <summary>
        /// Serialized form of an empty pack list, the value with no banner content.
        /// </summary>
        public static string GetEmptyValue()
        {
            return Serializator.ImageElementsToString(new List<ArtboardElementsPack>());
        }
        
        /// <summary>
        /// One pack per entry with a renderer, identified by renderer name and material index.
        /// Entries without a created banner, or never given details, store null elements.
        /// </summary>
        protected override string GetValue()
        {
            var allPacks = new List<ArtboardElementsPack>();
            foreach (var bannerInfo in BannersInfo)
            {
                if (bannerInfo.bannerRenderer == null)
                {
                    Debug.LogErrorFormat("product {0} contains wrong artboard surface (null)", Product.GetID());
                    continue;
                }
                allPacks.Add(new ArtboardElementsPack
                {
                    rendererName = bannerInfo.bannerRenderer.name,
                    materialIndex = bannerInfo.materialIndex,
                    elements = banners != null && banners.ContainsKey(bannerInfo) ? banners[bannerInfo].GetDetails() : null
                });
            }
            return Serializator.ImageElementsToString(allPacks);
        }

        /// <summary>
        /// Packs are matched to entries by renderer name and material index, and the first match
        /// wins. Matched banners get their elements replaced and the editor closed. Unmatched
        /// entries lose their user elements only if their banner already exists. A value that does
        /// not parse changes nothing.
        /// </summary>
        protected override void SetValue(string newValue)
        {
            if (Serializator.TryStringToImageElements(newValue, out var allPacks))
            {
                var clearList = new List<BannerInfo>(BannersInfo);
                allPacks.ForEach(a =>
                {
                    var target = BannersInfo.Find(x => x.bannerRenderer.name == a.rendererName && x.materialIndex == a.materialIndex);
                    if(target != null)
                    {
                        clearList.Remove(target);
                        CreateBannerIfNotExists(target);
                        banners[target].SetDetails(a.elements, false);
                        banners[target].SetArtboardEditorActivatedStatus(false);
                    }
                });
                clearList.ForEach(b =>
                {
                    if (banners.ContainsKey(b))
                    {
                        banners[b].SetDetails(null, false);
                    }
                });
            }
        }

        /// <summary>
        /// Appends to the banner index returned by Helpers.GetBestBannerIndex, going through the
        /// same range check as SetDetails.
        /// </summary>
        public void AddArtboardElements(List<ArtboardElement> elements)
        {
            var bannerIndex = Helpers.GetBestBannerIndex(this);
            SetDetails(bannerIndex, elements, true);
        }
    }
}
