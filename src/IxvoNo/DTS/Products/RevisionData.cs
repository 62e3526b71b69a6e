/*
 * Holds one saved revision of a document: its name and description, the placed products, and the
 * floor, unit and skybox settings. The parent revision id and the save time are stored as a string
 * and as ticks, and typed properties read and write them. GetAllReferencedImages and
 * GetAllReferencedProducts collect the Guids that a revision depends on. ChangesToSave compares
 * against a previous revision in a fixed order: properties, then products, then scene. It returns
 * the first kind of difference it finds.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;
using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// what one saved revision of a document holds
    /// </summary>
    [Serializable]
    public class RevisionData
    {
        public string Name;
        public string Description;
        public GuidSerializable PreviewImageId;
        /// <summary>
        /// This string is what gets serialized; ParentRevisionId exposes it as a Guid?.
        /// </summary>
        [SerializeField] private string parentRevisionId;
        [SerializeField] private long saveTimeStampTicks;

        public List<ProductData> Products = new List<ProductData>();
        public Vector3 FloorSize;
        public bool FloorEnabled;
        public string FloorMaterial;
        public string FloorArtboard;
        public GuidSerializable MeasurementUnitId;
        public float SkyboxBrightness;

        public Guid? ParentRevisionId
        {
            // A null or empty string reads as no parent; any other string goes to Guid.Parse,
            // which throws on a malformed value.
            get { return string.IsNullOrEmpty(parentRevisionId) ? (Guid?)null : Guid.Parse(parentRevisionId); }
            set { parentRevisionId = value?.ToString(); }
        }

        public DateTime SaveTimeStampUTC
        {
            // When nothing was ever set, the ticks are 0 and this reads as DateTime.MinValue in
            // UTC.
            get { return new DateTime(saveTimeStampTicks, DateTimeKind.Utc); }
            // ToUniversalTime converts local and Unspecified times, so the stored ticks are always
            // UTC.
            set { saveTimeStampTicks = value.ToUniversalTime().Ticks; }
        }

        /// <summary>
        /// the images the revision shows: those must be on disk to open it offline
        /// </summary>
        public HashSet<Guid> GetAllReferencedImages()
        {
            var images = new HashSet<Guid>();
            if (PreviewImageId != Guid.Empty)
                images.Add(PreviewImageId);
            // Candidates are the floor artboard and every product option value. Only strings
            // starting with "{" are parsed as image-element JSON, so plain values such as "1.5" or
            // "true" are skipped without an attempt.
            var values = new List<string> { FloorArtboard };
            Products?.ForEach(p => values.AddRange(p.ProductOptionValues.Values));
            foreach (var value in values)
                if (value != null && value.StartsWith("{") && Serializator.TryStringToImageElements(value, out var packs))
                    packs.ForEach(pack => pack.elements?.ForEach(e => images.Add(e.textureId)));
            return images;
        }

        /// <summary>
        /// the catalogue products placed in the revision
        /// </summary>
        public HashSet<Guid> GetAllReferencedProducts()
        {
            var products = new HashSet<Guid>();
            // The set holds each catalogue product once, so two placements of the same base
            // product give one entry.
            Products?.ForEach(p => products.Add(p.BaseProductId));
            return products;
        }

        /// <summary>
        /// what differs from a saved revision; the preview, parent and time stamp are not content
        /// </summary>
        public RevisionDelta ChangesToSave(DocumentRevisionInfo previous)
        {
            RevisionData old = previous.Data;
            if (old == null)
                return RevisionDelta.NoPreviousRevision;
            // The checks return on the first hit, so a revision whose name and products both
            // changed reports Properties.
            if (Name != old.Name || Description != old.Description)
                return RevisionDelta.Properties;
            if (!SameProducts(Products, old.Products))
                return RevisionDelta.Products;
            // SceneOf copies only the floor, unit and skybox fields and turns null strings into
            // "", so a null and an empty floor material compare equal. The preview, parent and
            // time stamp are not copied, so they never count.
            if (JsonUtility.ToJson(SceneOf(this)) != JsonUtility.ToJson(SceneOf(old)))
                return RevisionDelta.Scene;
            return RevisionDelta.THERE_IS_NO_CHANGES;
        }

        public static string SerializeContent(RevisionData data)
        {
            // Null data gives "" rather than a JSON "null".
            return data == null ? string.Empty : JsonUtility.ToJson(data);
        }

        private static RevisionData SceneOf(RevisionData data) => new RevisionData
        {
            FloorSize = data.FloorSize, FloorEnabled = data.FloorEnabled, FloorMaterial = data.FloorMaterial ?? string.Empty,
            FloorArtboard = data.FloorArtboard ?? string.Empty, MeasurementUnitId = data.MeasurementUnitId, SkyboxBrightness = data.SkyboxBrightness,
            Products = null
        };

        private static bool SameProducts(List<ProductData> a, List<ProductData> b)
        {
            // Null lists are treated as empty, so null and an empty list compare equal.
            a = a ?? new List<ProductData>();
            b = b ?? new List<ProductData>();
            if (a.Count != b.Count)
                return false;
            foreach (var p in a)
            {
                // Products are matched by Id, not by list position, so reordering alone is not a
                // change.
                var q = b.Find(x => x.Id == p.Id);
                // Small drift is allowed: a position must move more than 0.001 (squared 1e-6). For
                // rotation, 359.995 against 0 gives DeltaAngle 0.005, which counts as the same.
                if (q == null || q.BaseProductId != p.BaseProductId || q.GroupId != p.GroupId
                    || (q.Position - p.Position).sqrMagnitude > 1e-6f || Mathf.Abs(Mathf.DeltaAngle(q.Rotation, p.Rotation)) > 0.01f)
                    return false;
                var pv = p.ProductOptionValues;
                var qv = q.ProductOptionValues;
                // Option dictionaries must have the same keys with equal string values.
                if (pv.Count != qv.Count)
                    return false;
                foreach (var pair in pv)
                    if (!qv.TryGetValue(pair.Key, out var value) || value != pair.Value)
                        return false;
            }
            return true;
        }
    }
}
