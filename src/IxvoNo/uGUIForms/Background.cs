/*
 * Full-screen background form that shows either a sprite or a texture. Initialize must run first,
 * because it stores the RawImage's starting texture as the default. A null or destroyed sprite or
 * texture restores that default instead of being applied.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/Background")]
    public class Background : Base
    {
        [SerializeField] private RawImage backgroundImage;

        private Texture defaultTexture;
        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.UIBackground;

        public IPromise Initialize()
        {
            defaultTexture = backgroundImage.texture;
            return new Deferred().Resolve();
        }

        public void SetBackground(Sprite sprite)
        {
            if (sprite)
            {
                backgroundImage.SetSprite(sprite);
            }
            else
            {
                SetDefaultBackground();
            }
        }

        public void SetBackground(Texture2D texture)
        {
            if (texture)
            {
                backgroundImage.SetTexture(texture);
            }
            else
            {
                SetDefaultBackground();
            }
        }

        public void SetDefaultBackground()
        {
            backgroundImage.SetTexture(defaultTexture);
        }
    }
}
