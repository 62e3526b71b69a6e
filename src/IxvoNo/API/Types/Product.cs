/*
 * Wire form of a product that holds only an id and a name; it converts to and from ProductInfo and
 * streams the GUID before the text.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Stream;
using static IxvoNo.DTS.ProductsList;

namespace IxvoNo.API.Types
{

    public struct Product : IStreamable
    {
        public Guid id;
        public string name;

        /// <summary>
        /// Only the id and name are taken from ProductInfo, so nothing else in it travels with this
        /// struct.
        /// </summary>
        public Product(ProductInfo origin)
        {
            id = origin.id;
            name = origin.name;
        }

        public ProductInfo ToProductInfo()
        {
            return new ProductInfo()
            {
                id = this.id,
                name = this.name,
            };
        }

        public void ReadFromStream(RawStream stream)
        {
            id = stream.ReadGuid();
            name = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(id);
            stream.WriteText(name);
        }
    }
}
