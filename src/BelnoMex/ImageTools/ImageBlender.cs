/*
 * Blends user drawings onto a texture by handing both to an ImageCombiner sized to the texture,
 * and returns a promise that resolves with the combined texture.
 */
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Products;
using IxvoNo.Utility;
using UnityEngine;

namespace BelnoMex.ImageTools
{
    public class Blender
    {
        public static IPromise<Texture2D> Blend(Texture2D texture, IEnumerable<ArtboardElement> userDrawings)
        {
            var result = new Deferred<Texture2D>();
            var sz = new Vector2Int(texture.width, texture.height);

            var combiner = new ImageCombiner(sz, ImageCombiner.CombineMode.Screenshot);
            // The combiner is destroyed inside the callback, after its image has been read. If the
            // callback never runs, the promise stays pending.
            combiner.Update(texture, userDrawings, false, () =>
            {
                var blendedTexture = combiner.CombinedImageAsTexture2D(false);
                combiner.Destroy();
                result.Resolve(blendedTexture);
            });

            return result;
        }
    }
}
