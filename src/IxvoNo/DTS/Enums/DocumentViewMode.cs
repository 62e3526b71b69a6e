namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// the scene's view: perspective 3-D or the orthographic top view (the UI, the forms and the camera name them apart)
    /// </summary>
    public enum DocumentViewMode
    {
        /// <summary>
        /// ViewMode3D is 0, the default. Projective and Actual are both 3-D, and Orthographic and
        /// Top are both 2-D.
        /// </summary>
        ViewMode3D,
        ViewMode2D,

        Projective = ViewMode3D,
        Actual = ViewMode3D,
        Orthographic = ViewMode2D,
        Top = ViewMode2D
    }
}
