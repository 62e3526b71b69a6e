/*
 * Marks a point and direction on a track and draws its links in the scene view. Position and
 * Forward read the transform once and cache the values until Update clears them, and
 * PathController reads them when matching neighbours. Each marker refreshes the controller's
 * shared marker list when it is created or destroyed. Its gizmo draws forward links from its front
 * corners and backward links from its rear corners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Train
{
    [ExecuteInEditMode]
    public class PathMarker : MonoBehaviour
    {
        public float maxDistanceToNextMarker = 0.5f;

        Vector3? _position;
        public Vector3 Position {
            get {
                if (!_position.HasValue && transform) _position = transform.position;
                // When there is no cached value and no transform to read, the lastKnownPosition
                // field is returned instead.
                return _position.HasValue ? _position.Value : lastKnownPosition;
            }
        }
        Vector3? _forward;

        public Vector3 Forward {
            get {
                if (!_forward.HasValue && transform) _forward = transform.forward;
                return _forward.HasValue ? _forward.Value : lastKnownForward;
            }
        }

        Vector3 lastKnownPosition = Vector3.zero;
        Vector3 lastKnownForward = Vector3.forward;

        /// <summary>
        /// Scratch list reused by the gizmo queries so each draw does not allocate a new list.
        /// </summary>
        List<PathMarker> cache = new List<PathMarker>();
        
        /// <summary>
        /// Clearing the caches each frame makes the next read sample the transform again, so a
        /// moved marker is picked up. ExecuteInEditMode makes this happen in the editor too.
        /// </summary>
        void Update() {
            _position = null;
            _forward = null;
        }

        void Awake() {
            PathController.RefreshMarkers();
        }

        void OnDestroy() {
            PathController.RefreshMarkers();
        }

        void OnDrawGizmos() {
            var v3Right = new Vector3(0.05f, 0, 0f);
            var v3Forward = new Vector3(0f, 0, 0.1f);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position, 0.05f);
            Gizmos.color = Color.yellow;
            // Two yellow rails drawn 0.05 either side of the marker and spanning 0.1 forward and
            // back, showing its orientation.
            Gizmos.DrawLine(transform.TransformPoint(v3Right + v3Forward), transform.TransformPoint(v3Right - v3Forward));
            Gizmos.DrawLine(transform.TransformPoint(-v3Right + v3Forward), transform.TransformPoint(-v3Right - v3Forward));
            Gizmos.color = Color.red;
            // Cleared before each query because GetNextMarkers only appends.
            cache.Clear();
            PathController.GetNextMarkers(this, true, cache);
            for (var i = 0; i < cache.Count; ++i) {
                Gizmos.DrawLine(transform.TransformPoint(v3Right + v3Forward), cache[i].Position);
                Gizmos.DrawLine(transform.TransformPoint(-v3Right + v3Forward), cache[i].Position);
            }
            cache.Clear();
            PathController.GetNextMarkers(this, false, cache);
            for (var i = 0; i < cache.Count; ++i) {
                Gizmos.DrawLine(transform.TransformPoint(v3Right - v3Forward), cache[i].Position);
                Gizmos.DrawLine(transform.TransformPoint(-v3Right - v3Forward), cache[i].Position);
            }
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, maxDistanceToNextMarker);
        }
    }
}
