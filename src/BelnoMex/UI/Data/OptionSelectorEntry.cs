/*
 * Pairs an option id with the localization key for its shown name.
 */
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace BelnoMex.UI.Data
{
    public struct OptionSelectorEntry
    {
        public string optionId;
        public LocalizationKeyKeeper nameKey;
    }
}
