/*
 * Writes a plain-text report of the 3-D scene: a line per product with indented option and texture
 * lines, then a line per rotation ring and scale handler, then the floor and the camera, ending in
 * a fixed marker line that shows where the output stops. Screen points come from the camera's
 * WorldToScreenPoint, taken from Root.Root.CameraController. Numbers are printed in invariant
 * culture with at most three decimals.
 */
using System.Globalization;
using System.Text;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.Host
{
    // Describes the 3-D scene: each product (position, turn about Y, scale, selection, where it is on the screen, its options' values
    // and the textures on it),
    // the editing widgets and the camera.
    public static class SceneQuery
    {
        public static string Scene()
        {
            var sb = new StringBuilder();
            var camera = Root.Root.CameraController;
            foreach (var product in Object.FindObjectsOfType<ProductController>())
            {
                var t = product.transform;
                // The product's screen point is the centre of its collider bounds, not its
                // transform position.
                Vector3 screen = camera.GetCamera().WorldToScreenPoint(product.ColliderBounds.center);
                sb.AppendLine($"product {product.name} id={product.ID} position={F(t.position)} rotationY={N(t.rotation.eulerAngles.y)} scale={F(t.localScale)} size={F(product.ColliderBounds.size)} selected={product.SelectionBoxShown} screen=({N(screen.x)}, {N(screen.y)})");
                foreach (var option in product.AllOptions)
                    sb.AppendLine($"  option {option.ID} {option.GetType().Name.Replace("ProductControllerOption", "")}={option.Value}");
                // Only renderers whose shared material has a main texture are listed.
                foreach (var renderer in product.GetComponentsInChildren<MeshRenderer>())
                    if (renderer.sharedMaterial != null && renderer.sharedMaterial.mainTexture != null)
                        sb.AppendLine($"  texture {renderer.name} {renderer.sharedMaterial.mainTexture.width}x{renderer.sharedMaterial.mainTexture.height}");
            }
            foreach (var ring in Object.FindObjectsOfType<RotationRing>())
            {
                // the grip: a point of the ring just outside the product, on the camera's side
                Vector3 towardsCamera = camera.GetCamera().transform.position - ring.transform.position;
                // Flattened to the ground plane: ring at (0, 0, 0) and camera at (3, 5, 4) give
                // (3, 0, 4), normalized to (0.6, 0, 0.8).
                towardsCamera.y = 0;
                var area = ring.GetComponentInChildren<BoxCollider>();
                // A box 4 wide gives a reach of 1.75, so the grip in that example is (1.05, 0,
                // 1.4). With no BoxCollider on the ring or below it, reach is 0 and the grip is
                // the ring's centre.
                float reach = area ? area.size.x * 0.5f - 0.25f : 0f;
                Vector3 grip = ring.transform.position + towardsCamera.normalized * reach;
                sb.AppendLine($"rotation ring at {F(ring.transform.position)} grip screen={S(camera, grip)}");
            }
            foreach (var handler in Object.FindObjectsOfType<ScaleHandler>())
                sb.AppendLine($"scale handler at {F(handler.transform.position)} axis={F(handler.Axis)} screen={S(camera, handler.transform.position)}");
            var floor = BelnoMex.Core.FloorController;
            var floorObject = Object.FindObjectOfType<SceneFloorController>();
            // "shown" only says whether a SceneFloorController object is found, apart from the
            // floor settings read from FloorController.
            sb.AppendLine($"floor size={F(floor.GetFloorSize())} enabled={floor.GetFloorEnabled()} material={floor.GetFloorMaterial()} shown={floorObject != null}");
            var cameraTransform = camera.GetCamera().transform;
            sb.AppendLine($"camera at {F(cameraTransform.position)} rotation={F(cameraTransform.rotation.eulerAngles)} view={camera.CurrentViewMode} orthographic={camera.GetCamera().orthographic}");
            sb.Append("--- end of scene");
            return sb.ToString();
        }

        private static string S(Interfaces.ICameraController camera, Vector3 world)
        {
            Vector3 screen = camera.GetCamera().WorldToScreenPoint(world);
            return $"({N(screen.x)}, {N(screen.y)})";
        }

        private static string F(Vector3 v) => $"({N(v.x)}, {N(v.y)}, {N(v.z)})";
        /// <summary>
        /// For example 1.23456 prints as "1.235" and 2.0 as "2".
        /// </summary>
        private static string N(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
