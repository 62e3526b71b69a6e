using IxvoNo.Data.Enums;
using UnityEngine;

namespace IxvoNo.Isolated.UI.Forms
{
    /// <summary>
    /// the form behind all others: the space where no form is, through which the pointer reaches the scene
    /// </summary>
    [UILayer(UILayers.Document)]
    public partial class ClickThrough : MonoBehaviour, IUIForm
    {
        /// <summary>
        /// Only turns the form on; UIController makes it under the canvas behind the scene.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
