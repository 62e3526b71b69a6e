/*
 * Nodes controller states; only Default, value zero, is defined.
 */
namespace UnityExtensions.NodeSystem
{
    public enum NodesControllerStates
    {
        Default = 0
    }
}
