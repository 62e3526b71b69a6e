/*
 * Declares a camera controller component whose only member of its own is a Camera reference
 * assigned through the Unity inspector.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Common.Promises;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.CameraController
{
    //main

    public class CameraController : Controller_old, ICameraController
    {
        [SerializeField]
        private Camera camera;
    }
}
