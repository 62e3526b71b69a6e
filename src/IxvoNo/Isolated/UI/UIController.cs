/*
 * Hosts UI forms on two canvases: an overlay in front of the scene, and a camera-space canvas
 * pushed to the back of the camera's view. Forms are created on demand under the back canvas and
 * reused by type when shown again. All forms sit in one list sorted by the layer taken from their
 * UILayerAttribute.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Isolated.UI.Forms;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.Isolated.UI
{
    [ResourcesPath("UI/UIController")]
    public class UIController : MonoBehaviour, IUIController, Destroyable
    {
        [SerializeField]
        private Canvas formsRootInFront;
        [SerializeField]
        private Canvas formsRootBehind;

        public bool IsAlive =>
            this;

        private readonly List<IUIForm> allForms = new List<IUIForm>();
        private readonly Dictionary<IUIForm, int> formLayers = new Dictionary<IUIForm, int>();

        private void Start()
        {
            formsRootInFront.renderMode = RenderMode.ScreenSpaceOverlay;
            formsRootBehind.renderMode = RenderMode.ScreenSpaceCamera;

            Root.Root.CameraController.AttachCameraToCanvas(formsRootBehind);
            // Places the canvas just inside the far clip plane so the scene draws in front of it;
            // a far plane of 1000 gives a distance of 999.9.
            formsRootBehind.planeDistance = formsRootBehind.worldCamera.farClipPlane * 0.9999f;
        }

        private IPromise<T> Show<T>() where T : Component, IUIForm
        {
            var instance = GetExisting<T>();

            if (instance == null)
                instance = Create<T>();

            instance.Show();

            // The form is found or created synchronously, so the promise is already resolved when
            // it is returned.
            return Deferred<T>.Resolved(instance);
        }

        private T GetExisting<T>() where T : Component, IUIForm
        {
            var count = allForms.Count - 1;
            T instance = null;
            for (var i = 0; i <= count; i++)
            {
                // Returns the first form assignable to T, so an instance of a subclass also
                // satisfies a request for its base type.
                instance = allForms[i] as T;

                if (instance != null)
                    break;
            }

            return instance;
        }

        private T Create<T>() where T : Component, IUIForm
        {
            var instance = Root.Root.LocalResources.GetInstance<T>(formsRootBehind.transform, true, null);
            var attr = AttributeUtil.GetAttributeOfType<UILayerAttribute, T>();
            // A form type without the attribute goes to layer 0 and logs an error instead of
            // failing.
            if (attr != null)
                formLayers.Add(instance, (int)attr.GetLayer());
            else
            {
                formLayers.Add(instance, 0);
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.EX_UI_LayersMissing, "UI form {0} doesn't linked to any UI layer", typeof(T).Name);
            }

            allForms.Add(instance);
            // Re-sorts after every add so the list stays in ascending layer order.
            allForms.Sort(delegate (IUIForm x, IUIForm y)
            {
                return formLayers[x].CompareTo(formLayers[y]);
            });
            return instance;
        }

        public void Switch()
        {
            Show<ClickThrough>();
        }
    }

    /// <summary>
    /// Gives a form class its UI layer; only one is allowed per class, and subclasses do not
    /// inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    class UILayerAttribute : Attribute
    {
        private IxvoNo.Data.Enums.UILayers layer;
        public UILayerAttribute(IxvoNo.Data.Enums.UILayers layer)
        {
            this.layer = layer;
        }

        public IxvoNo.Data.Enums.UILayers GetLayer()
        {
            return layer;
        }
    }
}
