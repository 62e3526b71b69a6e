/*
 * Option that accepts a list of artboard elements to add, besides its option id.
 */
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.DTS.Products;

namespace IxvoNo.Interfaces.Products.Options
{
	public interface IArtboard : IBaseOption
    {
        void AddArtboardElements(List<ArtboardElement> elements);       
    }
}
