/*
 * An image with an id and a description. Create gives it a new random id and an empty description.
 */
using System;
using UnityEngine;

namespace IxvoNo.DTS
{
    public struct Image
    {
        public Guid id;
        public Texture2D texture;
        public string description;

        public static Image Create(Texture2D texture) => new Image { id = Guid.NewGuid(), texture = texture, description = string.Empty };
    }
}
