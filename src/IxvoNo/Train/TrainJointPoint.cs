using UnityEngine;

namespace IxvoNo.Train
{
    /// <summary>
    /// a wheel set of a train carriage: when the train is put down it sits on the nearest path marker of another product
    /// </summary>
    public class TrainJointPoint : MonoBehaviour
    {
        public void SnapToPath(Transform ownRoot)
        {
            PathMarker closest = null;
            float bestDistance = float.MaxValue;
            // Scans the whole scene on each call, and finds only active markers.
            foreach (var marker in Object.FindObjectsOfType<PathMarker>())
            {
                if (marker.transform.IsChildOf(ownRoot))
                    continue;
                float distance = (marker.Position - transform.position).sqrMagnitude;
                // Squared distances spare the square root; a marker counts only within its own
                // maxDistanceToNextMarker. With none in range, the wheel set stays where it is.
                if (distance < bestDistance && distance <= marker.maxDistanceToNextMarker * marker.maxDistanceToNextMarker)
                {
                    closest = marker;
                    bestDistance = distance;
                }
            }
            if (closest != null)
                transform.position = closest.Position;
        }
    }
}
