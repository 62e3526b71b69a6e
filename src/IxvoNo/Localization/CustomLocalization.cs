/*
 * Serializable record pairing a language and a key with its display text.
 */
using IxvoNo.DTS.Localization;
using System;

namespace IxvoNo.Localization
{
	[Serializable]
	public class CustomLocalization
	{
		public Language Language;
		public string Key;
		public string Text;
	}
}
