/*
 * Composites a background texture, a list of artboard elements and an optional marker into one
 * RenderTexture by drawing GL quads. Update stores the inputs, starts async loads for element
 * textures not yet cached, and draws at once. Each finished load redraws, so the image fills in as
 * textures arrive. A version counter makes callbacks from superseded Update calls, or from after
 * Destroy, return early. When nothing is pending, the ready callback fires once and the texture
 * cache is cleared unless the editor flag is set.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.Utility
{
    public class ImageCombiner
    {
        /// <summary>
        /// ArtboardSurface sizes each side to a power of two capped at 2048; Screenshot keeps the
        /// aspect ratio with a cap of 4096.
        /// </summary>
        public enum CombineMode
        {
            ArtboardSurface,
            Screenshot,
        }

        private List<ArtboardElement> elementsCache;
        /// <summary>
        /// Keyed by the element's Guid as a string. A null value marks a texture still loading or
        /// failed, and Draw skips it.
        /// </summary>
        private Dictionary<string, Texture2D> elementsTextureCache;

        private Material materialDrawer;
        private Material materialCleaner;

        public RenderTexture CombinedImage { get; private set; }

        private Vector2 targetSize;

        /// <summary>
        /// Ratio of the actual render texture size to targetSize, applied to every vertex so
        /// element coordinates given in target space land correctly.
        /// </summary>
        private Vector2 combinedImageScale;
        private Texture backgroundTexture;
        /// <summary>
        /// Counted per element, not per texture id, so two elements sharing an id each count and
        /// each decrement.
        /// </summary>
        private int pendingTexturesCount;
        private HashSet<string> loadingTextures = new HashSet<string>();
        private int updateVersion;
        private Action onDrawCompleted;
        private bool artboardEditorActivated;

        public ImageCombiner(Vector2Int targetSize, CombineMode combineMode)
        {
            this.targetSize = targetSize;

            int width = targetSize.x;
            int height = targetSize.y;

            combinedImageScale = Vector2.one;
            int maxTextureSize = combineMode switch
            {
                CombineMode.ArtboardSurface => 2048,
                CombineMode.Screenshot => 4096,
                _ => 1024
            };
            maxTextureSize = Mathf.Min(SystemInfo.maxTextureSize, maxTextureSize);

            switch (combineMode)
            {
                case CombineMode.ArtboardSurface:
                    // Example: 1500x900 stays under 2048, then ClosestPowerOfTwo gives 1024x1024,
                    // so the aspect ratio can change and a side can grow.
                    width = Mathf.ClosestPowerOfTwo(Mathf.Min(width, maxTextureSize));
                    height = Mathf.ClosestPowerOfTwo(Mathf.Min(height, maxTextureSize));
                    break;
                case CombineMode.Screenshot:
                    // Example: 6000x3000 with a 4096 cap gives scale 4096/6000, about 0.683, so
                    // roughly 4096x2048. Sizes under the cap keep scale 1.
                    float scale = Mathf.Min(1f, (float)maxTextureSize / Mathf.Max(width, height));
                    width = (int)(width * scale);
                    height = (int)(height * scale);
                    break;
            }

            combinedImageScale = new Vector2((float)width / targetSize.x, (float)height / targetSize.y);
    
            CombinedImage = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
            CombinedImage.wrapMode = TextureWrapMode.Repeat;

            // If the shader is missing, UI/Default is used so a material can still be created.
            Shader shaderDrawer = Shader.Find("Hidden/Blend Like UI");
            if (!shaderDrawer)
            {
                Debug.LogError("Shader \"Hidden/Blend Like UI\" not found. don't you forget to link it in graphics settings?");
                shaderDrawer = Shader.Find("UI/Default");
            }
            materialDrawer = new Material(shaderDrawer);
            
            Shader shaderCleaner = Shader.Find("Hidden/Cleaner");
            if (!shaderCleaner)
            {
                Debug.LogError("Shader \"Hidden/Cleaner\" not found. don't you forget to link it in graphics settings?");
                shaderCleaner = Shader.Find("UI/Default");
            }
            materialCleaner = new Material(shaderCleaner);
        }
        
        public void Update(Texture bgTexture, IEnumerable<ArtboardElement> elements, bool artboardEditorActivated, Action onReady)
        {
            // A null background falls back to the "whitepixel" resource.
            backgroundTexture = bgTexture == null ? Resources.Load<Texture2D>("whitepixel") : bgTexture;
            // The elements are copied, so later changes to the caller's collection don't affect
            // drawing.
            elementsCache = elements == null ? new List<ArtboardElement>() : new List<ArtboardElement>(elements);
            this.artboardEditorActivated = artboardEditorActivated;
            onDrawCompleted = onReady;
            UpdateElementTextureCache();
            Draw();
        }

        private void UpdateElementTextureCache()
        {
            if (elementsTextureCache == null)
            {
                elementsTextureCache = new Dictionary<string, Texture2D>();
            }

            // Each load callback captures this version, so it can tell whether a newer Update or
            // Destroy has happened since.
            int version = ++updateVersion;
            pendingTexturesCount = elementsCache.Count;
            // Draw, which a load callback reaches, sorts elementsCache. Iterating a copy keeps
            // this loop unaffected if that happens while it runs.
            List<ArtboardElement> cacheCopy = new List<ArtboardElement>(elementsCache);
            cacheCopy.ForEach((element) =>
            {
                Guid textureId = element.textureId;
                string textureIdString = textureId.ToString();
                // A load starts if the id was never seen or is still loading from an earlier
                // Update. A cached texture counts as settled at once.
                if (!elementsTextureCache.ContainsKey(textureIdString) || loadingTextures.Contains(textureIdString))
                {
                    // The null placeholder makes Draw skip this element until the load finishes.
                    elementsTextureCache[textureIdString] = null;
                    loadingTextures.Add(textureIdString);
                    Root.Root.Data.Images.Get(textureId).Done((img) =>
                    {
                        elementsTextureCache[textureIdString] = img.texture;
                    }).Always(() =>
                    {
                        loadingTextures.Remove(textureIdString);
                        // Stale callbacks still store the texture via Done, but they neither
                        // change the current pending count nor redraw.
                        if (version != updateVersion)
                        {
                            return;
                        }

                        // The entry is still null here only if the load did not succeed.
                        if (elementsTextureCache[textureIdString] == null)
                        {
                            LogHelper.Collector.LogError(this, "artboard image can't be loaded: " + textureIdString);
                        }

                        pendingTexturesCount--;
                        Draw();
                    });
                }
                else pendingTexturesCount--;
            });
        }

        private void Draw()
        {
            // The active render texture is saved and restored so callers' rendering state is left
            // as it was.
            RenderTexture prevRT = RenderTexture.active;
            RenderTexture.active = CombinedImage;

            GL.PushMatrix();
            // The pixel matrix puts the origin at the image center, so element positions are
            // offsets from the center, with half-pixel adjustments at the edges.
            GL.LoadPixelMatrix(-0.5f*CombinedImage.width + 0.5f,0.5f*CombinedImage.width - 0.5f, -0.5f*CombinedImage.height + 0.5f, 0.5f*CombinedImage.height - 0.5f);
            // The cleaner material is drawn first over the whole target area, before the
            // background and elements.
            DrawElement(materialCleaner, 0, Vector2.zero, targetSize);
            if (backgroundTexture)
            {
                DrawElement(backgroundTexture, 0, Vector2.zero, targetSize);
            }
    
            // Sort uses ArtboardElement's own ordering. Later elements in that order are drawn on
            // top.
            elementsCache.Sort();
            elementsCache.ForEach(x =>
            {
                string textureIdString = ((Guid)x.textureId).ToString();
                if (elementsTextureCache.ContainsKey(textureIdString) && elementsTextureCache[textureIdString])
                {
                    DrawElement(elementsTextureCache[textureIdString], x.rotation, x.position, x.size);
                }
            });

            if (artboardEditorActivated)
            {
                // The marker is loaded from Resources on every draw and covers the full target
                // area.
                Texture2D activeMarker = Resources.Load<Texture2D>("ActiveArtboardMarker");
                DrawElement(activeMarker, 0, Vector2.zero, targetSize);
            }
            
            GL.PopMatrix();
            RenderTexture.active = prevRT;

            // The cache is cleared only when every load has settled, so the next Update reloads
            // all textures unless the editor is active.
            if (pendingTexturesCount == 0)
            {
                if (!artboardEditorActivated)
                {
                    elementsTextureCache.Clear();    
                }
                
                if (onDrawCompleted != null)
                {
                    // The callback is cleared after it runs, so later redraws in the same cycle do
                    // not call it again.
                    onDrawCompleted();
                    onDrawCompleted = null;
                }
            }
        }

        /// <summary>
        /// Reads back the GPU image into a new Texture2D, which the caller then owns. RGB24 drops
        /// alpha.
        /// </summary>
        public Texture2D CombinedImageAsTexture2D(bool withAlpha)
        {
            Texture2D tex = new Texture2D(CombinedImage.width, CombinedImage.height, withAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
            RenderTexture prevRT = RenderTexture.active;
            RenderTexture.active = CombinedImage;
            tex.ReadPixels(new Rect(0, 0, CombinedImage.width, CombinedImage.height), 0, 0);
            tex.Apply();
            RenderTexture.active = prevRT;
            return tex;
        }
        
        /// <summary>
        /// Bumping the version makes in-flight load callbacks return before drawing into the
        /// destroyed texture.
        /// </summary>
        public void Destroy()
        {
            if (CombinedImage)
            {
                CombinedImage.DiscardContents(true, true);
                CombinedImage.Release();
                UnityEngine.Object.Destroy(CombinedImage);
            }
            UnityEngine.Object.Destroy(materialDrawer);
            UnityEngine.Object.Destroy(materialCleaner);
            updateVersion++;
        }

        private void DrawElement(Texture texture, float rotationAngle, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            // The element texture is bound to _ElementTex on the shared drawer material before
            // each quad.
            materialDrawer.SetTexture("_ElementTex", texture);
            DrawElement(materialDrawer, rotationAngle, anchoredPosition, sizeDelta);
        }

        private void DrawElement(Material mat, float rotationAngle, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            mat.SetPass(0);
            GL.Begin(GL.QUADS);
            DrawVertex(0, 0, rotationAngle, anchoredPosition, sizeDelta);
            DrawVertex(1, 0, rotationAngle, anchoredPosition, sizeDelta);
            DrawVertex(1, 1, rotationAngle, anchoredPosition, sizeDelta);
            DrawVertex(0, 1, rotationAngle, anchoredPosition, sizeDelta);
            GL.End();
        }

        private void DrawVertex(float baseX, float baseY, float rotationAngle, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            // Example: corner (1,1), size (200,100), no rotation, position (10,0), scale 0.5 gives
            // (0.5,0.5), then (100,50), then (110,50), then (55,25).
            Vector3 vertex = new Vector3(baseX - 0.5f, baseY - 0.5f, 0);
            vertex = Vector3.Scale(vertex, sizeDelta);
            // Rotation is in degrees about the Z axis, around the element's own center, before it
            // is moved into place.
            vertex = Quaternion.AngleAxis(rotationAngle, Vector3.forward) * vertex;
            vertex += (Vector3)anchoredPosition;
            vertex = Vector3.Scale(vertex, combinedImageScale);
            
            // Texture coordinates are the unit-square corners, so each texture is stretched across
            // its quad.
            GL.TexCoord2(baseX, baseY);
            GL.Vertex3(vertex.x, vertex.y, vertex.z);
        }
    }
}
