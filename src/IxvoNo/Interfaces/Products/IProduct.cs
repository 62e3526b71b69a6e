/*
 * Product with an id whose options are listed as links and fetched one link at a time.
 */
using IxvoNo.Links;
using UnityEngine;

namespace IxvoNo.Interfaces.Products
{
    public interface IProduct
    {
        string GetID();

        LinkToProductOption[] GetAllOptionIds();
        Options.IBaseOption GetOption(LinkToProductOption link);
    }
}
