/*
 * Option holding a readable and writable boolean plus a localization key keeper.
 */
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.Interfaces.Products.Options
{
	public interface ISnappingSwitcher : IBaseOption
	{
		bool ValueBool{ get; set; }

		LocalizationKeyKeeper GetLocalization();
    }
}
