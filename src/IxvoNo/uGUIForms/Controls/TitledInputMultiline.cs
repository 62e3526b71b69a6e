/*
 * The same input behaviour as TitledInput, bound to a separate multiline prefab.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/TitledInputMultiline")]
    public class TitledInputMultiline : TitledInput {
    }
}
