namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// what differs between the scene now and a saved revision
    /// </summary>
    public enum RevisionDelta
    {
        THERE_IS_NO_CHANGES,
        Properties,
        Products,
        Scene,
        NoPreviousRevision,

        /// <summary>
        /// Identical is another name for THERE_IS_NO_CHANGES. It is value 0 and so also the
        /// default.
        /// </summary>
        Identical = THERE_IS_NO_CHANGES
    }
}
