/*
 * Base for UI controls built from prefabs. Create looks up the prefab for the requested type,
 * instantiates it under a parent and can anchor it. Subclasses define ResetControl to undo their
 * setup.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms;
using IxvoNo.UI.Common;
using UnityEngine;
using UnityExtensions.Extensions;

namespace IxvoNo.UI.Controls {

    public abstract class Base : UI.Common.Base {

        public abstract void ResetControl();
        
        protected static T Create<T>(Transform parent, Anchor anchor, float offset = 0) where T : Base {
            var instance = Create<T>(parent);

            instance.GetComponent<RectTransform>().SetAnchor(anchor, offset);

            return instance;
        }

        protected static T Create<T>(Transform parent) where T : Base {
            var prefab = Root.Root.LocalResources.GetPrefab<T>();
            var retVal = Instantiate(prefab);
           
            retVal.transform.SetParent(parent);
            // SetParent keeps world transform by default, which can change local scale, so the
            // prefab's own scale is restored afterwards.
            retVal.transform.localScale = prefab.transform.localScale;

            return retVal;
        }
    }
}
