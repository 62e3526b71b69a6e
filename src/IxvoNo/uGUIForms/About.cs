/*
 * Popup form that adds a round Cancel button at the lower center and passes the caller's handler
 * to it. Its Initialize returns a promise that is already resolved.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Promises;
using IxvoNo.UI.Common;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Forms/About")]
    public class About : Base
    {
        public override IxvoNo.Data.Enums.UILayers myUILayer { get { return IxvoNo.Data.Enums.UILayers.PopupWindows; } }

        public IPromise Initialize(Action<ButtonProcessResultCallbacks> onHide)
        {
            this.AddRoundButton<Cancel>(Anchor.LowerCenter, 1f).Initialize(onHide);
            return new Deferred().Resolve();
        }
    }
}
