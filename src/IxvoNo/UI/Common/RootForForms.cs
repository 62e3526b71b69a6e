/*
 * Holds the RectTransform that forms are placed under and hands it out through a promise. On wake
 * it also destroys the debug tools object when configuration turns them off.
 */
using UnityEngine;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Common {
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/RootForForms")]
    public class RootForForms : MonoBehaviour {
        [SerializeField] private GameObject debugToolsRoot;

        private RectTransform rootTransformForForms;
        
        private int startFrame;

        private void Awake() {
            rootTransformForForms = GetComponent<RectTransform>();
            startFrame = Time.frameCount;

            if (debugToolsRoot != null && !Core_old.GetConfiguration().GetShowDebugToolsFlag()) {
                Destroy(debugToolsRoot);
            }
        }

        public IPromise<RectTransform> GetRootTransformForForms() {
            var deferred = new Deferred<RectTransform>();

            // A request made in the same frame as Awake waits one frame before resolving. A
            // request in any later frame resolves at once with the cached transform.
            if (Time.frameCount > startFrame) {
                deferred.Resolve(rootTransformForForms);
            } else {
                Timers.WaitOneFrame().Done(() => {
                    deferred.Resolve(rootTransformForForms);
                });
            }


            return deferred;
        }
    }
}
