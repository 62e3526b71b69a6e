/*
 * Image control whose Initialize passes the texture and optional click action straight to
 * BaseImage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public class Logo : BaseImage
	{
		public void Initialize(Texture2D texture, Action onClick = null)
		{
			base.Initialize(texture, onClick);
		}
	}
}
