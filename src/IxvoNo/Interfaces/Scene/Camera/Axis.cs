namespace IxvoNo.Interfaces.Scene.Camera
{
    /// <summary>
    /// a scene axis (product sizes are set per axis)
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// Sizes of resizable options are asked for per axis.
        /// </summary>
        X,
        Y,
        Z
    }
}
