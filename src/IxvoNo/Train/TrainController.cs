using UnityEngine;

namespace IxvoNo.Train
{
    /// <summary>
    /// a train product: while dragged its wheel sets move with it, when put down they sit on the track's path markers
    /// </summary>
    public class TrainController : MonoBehaviour
    {
        public bool IsDragged { get; private set; }

        public void DragStarted()
        {
            IsDragged = true;
        }

        public void DragFinished()
        {
            IsDragged = false;
            // Runs before the wheel sets snap, since they search the path markers.
            PathController.RefreshMarkers();
            // The train's own transform lets each wheel set skip markers that belong to this
            // train.
            foreach (var joint in GetComponentsInChildren<TrainJointPoint>())
                joint.SnapToPath(transform);
        }
    }
}
