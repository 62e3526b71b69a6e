/*
 * Links path markers into a graph on demand. It caches every PathMarker in the scene and, for a
 * given marker and direction, collects the other markers that lie ahead within reach and roughly
 * line up with both markers' facing. RefreshMarkers fills the cache, and markers call it on Awake
 * and OnDestroy. GetNextMarkers fills the cache lazily, but GetClosestMarker returns null until
 * something has filled it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Train {
    public static class PathController {
        /// <summary>
        /// Compared against cos² of the angle, so 0.75 allows angles under 30 degrees, since cos
        /// 30° ≈ 0.866 and 0.866² ≈ 0.75.
        /// </summary>
        const float squaredDotProductThresholdToLinkParts = 0.75f;
        
        static PathMarker[] allMarkers;

        public static void RefreshMarkers() {
            allMarkers = Object.FindObjectsOfType<PathMarker>();
        }

        /// <summary>
        /// Appends matches to resultContainer without clearing it, so callers must clear it first.
        /// The current marker is skipped by reference.
        /// </summary>
        public static void GetNextMarkers(PathMarker currentMarker, bool forward, List<PathMarker> resultContainer) {
            if (allMarkers == null) RefreshMarkers();
            for (var i = 0; i < allMarkers.Length; ++i) {
                var marker = allMarkers[i];
                if (marker == currentMarker) continue;

                var cmToMarker = marker.Position - currentMarker.Position;
                var cmToMarkerMagnitude = cmToMarker.sqrMagnitude;
             
                //Dot(A, B) = |A||B|cosθ
                //cosθ = 1 - straight line, -1 - reversed, 0 - perpendicular
                var dotMarkers = Vector3.Dot(currentMarker.Forward * (forward ? +1 : -1), cmToMarker);
                var dotMarkerAndNext = Vector3.Dot(marker.Forward, cmToMarker);

                // Squared forms avoid square roots. With a unit Forward, dot = |v|cosθ, so dot² >
                // 0.75·|v|² means cos²θ > 0.75. The first dot must also be positive, so the marker
                // is ahead in the chosen direction. The second is only squared, so the next marker
                // may face either way. Example: a marker 0.4 away at 20° gives dot² = 0.16·0.883 ≈
                // 0.141, which beats 0.75·0.16 = 0.12, so it is accepted.
                if(cmToMarkerMagnitude <= currentMarker.maxDistanceToNextMarker * currentMarker.maxDistanceToNextMarker 
                && dotMarkers > 0f 
                && dotMarkers * dotMarkers > squaredDotProductThresholdToLinkParts * cmToMarkerMagnitude
                && dotMarkerAndNext * dotMarkerAndNext > squaredDotProductThresholdToLinkParts * cmToMarkerMagnitude
                )
                    resultContainer.Add(marker);
            }
        }

        public static PathMarker GetClosestMarker(Vector3 position) {
            PathMarker result = null;
            float? minDistance = null;
            if (allMarkers != null)
                for (var i = 0; i < allMarkers.Length; ++i) {
                    var marker = allMarkers[i];
                    var distance = (marker.Position - position).sqrMagnitude;
                    // Linear scan on squared distance. A tie keeps the first marker found.
                    if (!minDistance.HasValue || minDistance.Value > distance) {
                        result = marker;
                        minDistance = distance;
                    }
                }
            return result;
        }

    }
}
