using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using IxvoNo.Common.Promises;
using IxvoNo.Products;
using IxvoNo.Root;
using UnityEngine;
using IxvoNo.Presenters;

namespace IxvoNo.CameraController
{
    //main

    public class CameraController : Controller_old, ICameraController
    {
        [SerializeField]
        private Camera camera;
    }
}
