using System;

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
    }
}
