/*
 * Contracts for UI controls that edit a value of type T, whether plain, limited to a range with a
 * step, or picked from a supplied item list. Value changes carry a flag telling whether the value
 * is final, and the release event passes the manipulator itself to its handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IxvoNo.DTS.Localization;

namespace BelnoMex.UI.Interfaces
{
    public delegate void ValueChanged<T>(T newValue, bool isFinalValue);

    public interface IUXManipulator<T>
    {
        event System.Action<IUXManipulator<T>> OnManipulatorRelease;
        event ValueChanged<T> OnValueChange;

        void SetManipulatorName(LocalizationKey textKey);
        void SetValueName(string valueName);

        void SetValue(T value);       
    }

    public interface IUXManipulatorRanged<T> : IUXManipulator<T>
    {
        void SetRange(T minValue, T maxValue, T valueChangeStep);
    }

    /// <summary>
    /// Items and their thumbnails are pulled from this provider on request rather than handed over
    /// as a fixed list.
    /// </summary>
    public interface ListOfItemsOnDemand<T>
    {
        IEnumerable<T> GetItems();
        Sprite GetThumbnail(T item);
    }

    public interface IUXManipulatorListOfItems<T> : IUXManipulator<T>
    {
        void SetItems(ListOfItemsOnDemand<T> listOfItems);
    }
}
