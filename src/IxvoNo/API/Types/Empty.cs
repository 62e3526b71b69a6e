namespace IxvoNo.API.Types
{
    /// <summary>
    /// the result of a message whose answer carries nothing but its error code
    /// </summary>
    public struct Empty { }
}
