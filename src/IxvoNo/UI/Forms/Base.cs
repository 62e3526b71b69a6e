/*
 * Base for forms placed under the UI root's form transform. Create instantiates a form once that
 * transform is available, registers the form with the UI root and resolves the returned promise
 * with it; if the transform can't be obtained, the promise is rejected. OnDestroy unregisters only
 * forms that Create registered.
 */
using IxvoNo.Common.Promises;
using UnityEngine;

namespace IxvoNo.UI.Forms {

    public abstract class Base : UI.Common.Base {

        private bool registeredInUIRoot;

        /// <summary>
        /// Windows by default; a subclass overrides this to put its form on another layer.
        /// </summary>
        public virtual Data.Enums.UILayers myUILayer { get { return Data.Enums.UILayers.Windows; } }

        protected static IPromise<T> Create<T>() where T : Base {
            var deferred = new Deferred<T>();
            var uiRoot = Core_old.GetUIRoot();
            uiRoot.GetRootTransformForUIForms()
                .Done(rootTransform => {
                    var form = Root.Root.LocalResources.GetInstance<T>(rootTransform);
                    form.registeredInUIRoot = true;
                    uiRoot.RegisterForm(form);
                    deferred.Resolve(form);
                })
                .Fail(ex => deferred.Reject(ex));
            return deferred;
        }

        protected void DestroyForm() {
            Destroy(gameObject);
        }

        protected T AddWindowPart<T>(Transform parent) where T : BelnoMex.UI.Base {
            var prefab = Root.Root.LocalResources.GetPrefab<T>();
            var instance = Instantiate(prefab);
            // With worldPositionStays false the part keeps its local layout values, and its scale
            // is copied from the prefab.
            instance.transform.SetParent(parent, false);
            instance.transform.localScale = prefab.transform.localScale;
            return instance;
        }

        protected virtual void OnDestroy() {
            if (registeredInUIRoot) {
                registeredInUIRoot = false;
                Core_old.GetUIRoot().UnregisterForm(this);
            }
        }
    }
}
