using System;

namespace IxvoNo.Links
{
    /// <summary>
    /// names one option of the same product by its option id
    /// </summary>
    [Serializable]
    public class LinkToProductOption : BaseLink
    {
        public LinkToProductOption(string optionId)
        {
            id = optionId;
        }
    }
}
