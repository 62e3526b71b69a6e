namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// what a camera shot shows: the current view, a thumbnail, or an orthographic projection of the scene
    /// </summary>
    public enum CameraShotType
    {
        /// <summary>
        /// No explicit numbers, so the order is the value. Inserting a member renumbers every later
        /// one.
        /// </summary>
        Screenshot,
        Thumbnail,
        PreviewForAnyNeeds,
        Top,
        Bottom,
        Left,
        Right,
        Front,
        Back,
        CalculatedByBoundingBox,
        Kaleidoscope
    }
}
