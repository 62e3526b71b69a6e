/*
 * Option that reports for each axis whether it can be resized and exposes that axis's size as a
 * stateful float.
 */
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Interfaces.Scene.Camera;
using UnityEngine;

namespace IxvoNo.Interfaces.Products.Options
{
    public interface IResizable : IBaseOption
    {
        bool IsAxisResizable(Axis axis);
        IStatefulEvent<float> GetAxisSize(Axis axis);
    }
}
