/*
 * Wire form of a category: its id, name, sort order and the GUIDs of its products. The constructor
 * and ToCategoryInfo convert between this struct and CategoryInfo, turning each product entry
 * between Guid and GuidSerializable, while ReadFromStream and WriteToStream share one field order.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Stream;
using static IxvoNo.DTS.CategoriesList;

namespace IxvoNo.API.Types
{
    public struct Category : IStreamable
    {
        public Guid id;
        public string name;
        public int order;

        public Guid[] products;

        public Category(CategoryInfo origin)
        {
            this.id = origin.id;
            this.name = origin.name;
            this.order = origin.order;

            // origin.products must not be null; an empty array yields an empty products array. The
            // reverse loop still copies index by index, so product order is kept.
            int count = origin.products.Length;
            this.products = new Guid[count];
            for (int i = count - 1; i >= 0; i--)
            {
                this.products[i] = origin.products[i];
            }
        }

        /// <summary>
        /// Same precondition on products; for example, products {A, B} becomes productIds {A, B},
        /// with each entry converted to GuidSerializable.
        /// </summary>
        public CategoryInfo ToCategoryInfo()
        {
            int count = this.products.Length;
            GuidSerializable[] productIds = new GuidSerializable[count];
            for (int i = count - 1; i >= 0; i--)
            {
                productIds[i] = this.products[i];
            }
            return new CategoryInfo
            {
                id = this.id,
                name = this.name,
                order = this.order,
                products = productIds,
            };
        }

        public void ReadFromStream(RawStream stream)
        {
            this.id = stream.ReadGuid();
            this.name = stream.ReadText();
            this.order = stream.ReadInt32();
            this.products = stream.ReadGuidArray();
        }

        public void WriteToStream(RawStream stream)
        {
            // The order id, name, order, products must match ReadFromStream exactly.
            stream.WriteGuid(this.id);
            stream.WriteText(this.name);
            stream.WriteInt32(this.order);
            stream.WriteGuidArray(this.products);
        }
    }
}
