/*
 * Base for message popups on the PopupMessages UI layer. It creates the one-column layout and adds
 * a single dialogue text, which subclasses then extend with buttons. Subclasses call one of the
 * two initializers before touching Layout or dialogueText.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.Utility;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS;
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Root;
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms
{
    public abstract class MessageBase : BasePopup<OneColumnPopup>
    {
        public override IxvoNo.Data.Enums.UILayers myUILayer
        {
            get { return IxvoNo.Data.Enums.UILayers.PopupMessages; }
        }

        /// <summary>
        /// Takes one optional string argument and a minimum width chosen by the caller.
        /// </summary>
        public void Initialize(LocalizationKey message, string messageArguments = null, float minWidth = 400)
        {
            CreateLayout();

			// Because children are not forced to expand, the minWidth set on the text's
			// LayoutElement below controls its width.
			Layout.panel.childForceExpandWidth = false;
            dialogueText = InstantiateControl<DialogueText>(Layout.panel.transform);
            dialogueText.GetComponent<LayoutElement>().minWidth = minWidth;            

            dialogueText.SetLabel(message, messageArguments);
        }

		/// <summary>
		/// Works like Initialize but formats the text with any number of arguments and uses a fixed
		/// minimum width of 400.
		/// </summary>
		public void InitializeNew(LocalizationKey message, params object[] args)
		{
			CreateLayout();

			Layout.panel.childForceExpandWidth = false;
			dialogueText = InstantiateControl<DialogueText>(Layout.panel.transform);
			dialogueText.GetComponent<LayoutElement>().minWidth = 400;

			dialogueText.SetLabel(message, args);
		}

		protected DialogueText dialogueText;
    }
}
