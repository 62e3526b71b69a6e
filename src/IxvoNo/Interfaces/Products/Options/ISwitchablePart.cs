/*
 * Option exposing its on or off state as a stateful boolean.
 */
using IxvoNo.Common.StatefulEvent;
using UnityEngine;

namespace IxvoNo.Interfaces.Products.Options
{
	public interface ISwitchablePart : IBaseOption
    {
        IStatefulEvent<bool> GetPartState();
    }
}
