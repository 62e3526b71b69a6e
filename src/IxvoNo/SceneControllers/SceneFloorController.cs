/*
 * Builds and rebuilds three child meshes sized to the scene's width (x) and length (z): a floor
 * slab, a soft shadow beneath it, and a line grid. CreateSceneEdges must run first. It creates the
 * host object rotated 180° about Y, creates the three children, and attaches a material switcher
 * and a banner controller to the floor. UpdateSceneEdges sets the material and artboard values.
 * Only after both controllers report their value set does it destroy the previous meshes and
 * generate new ones. DestroySceneEdges releases the meshes and then the host object.
 */
using System.Collections.Generic;
using IxvoNo.Data;
using IxvoNo.Root;
using static BelnoMex.Core;
using BelnoMex.Scene;
using BelnoMex.Scene.Floor;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    public class SceneFloorController : MonoBehaviour
    {
        
        /// <summary>
        /// Children of this object, set in CreateSceneEdgesInstance and cleared to null by
        /// DestroySceneEdges.
        /// </summary>
        private GameObject floorGO;
        private GameObject shadowGO;
        private GameObject gridGO;
    
        public ProductControllerOptionBannerMulti ArtboardController { get; private set; }
        public ProductControllerOptionMaterialSwitcher MaterialSelector { get; private set; }

        /// <summary>
        /// The children are parented with worldPositionStays false, so they inherit this 180° turn
        /// about the up axis.
        /// </summary>
        public static SceneFloorController CreateSceneEdges()
        {
            var sceneFloorControllerGO = new GameObject("SceneFloorController");
            var instance = sceneFloorControllerGO.AddComponent<SceneFloorController>();
            
            instance.transform.position = Vector3.zero;
            instance.transform.rotation = Quaternion.AngleAxis(180f, Vector3.up);

            instance.CreateSceneEdgesInstance();
            return instance;
        }
    
        private void CreateSceneEdgesInstance()
        {
            /*FLOOR*/
            floorGO  = new GameObject("SceneFloor");
        
            var floor_MeshFilter = floorGO.AddComponent<MeshFilter>();
            var floor_MeshRenderer = floorGO.AddComponent<MeshRenderer>();
            // The floor starts with no material, and this renderer is then handed to
            // MaterialSelector as its target, at material slot 0.
            floor_MeshRenderer.material = null;
            floorGO.transform.SetParent(this.transform, false);
            
            MaterialSelector = floorGO.AddComponent<ProductControllerOptionMaterialSwitcher>();
            
            var materials = IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>();
            materials.ApplyAllMaterialsTo(MaterialSelector);
            
            MaterialSelector.TargetRenderer = floor_MeshRenderer;
            MaterialSelector.MaterialIndex = 0;
        
            ArtboardController = floorGO.AddComponent<ProductControllerOptionBannerMulti>();
            // The artboard starts square at the maximum resolution; UpdateSceneEdges reshapes it
            // to the floor's aspect.
            var bannerInfo = new ProductControllerOptionBannerMulti.BannerInfo
            {
                bannerRenderer = floor_MeshRenderer,
                materialIndex = 0,
                artboardResolution = new Vector2Int(Defaults.MaxFloorArtboardResolution, Defaults.MaxFloorArtboardResolution)
            };
            ArtboardController.BannersInfo = new List<ProductControllerOptionBannerMulti.BannerInfo> { bannerInfo };

            
            /*SHADOW*/
            shadowGO = new GameObject("SceneShadow");
        
            var shad_MeshFilter = shadowGO.AddComponent<MeshFilter>();
            var shad_MeshRenderer = shadowGO.AddComponent<MeshRenderer>();
            // Only vertex positions and colours are generated for the shadow mesh.
            shad_MeshRenderer.material = FloorController.GetFloorShadowMaterial();
            shadowGO.transform.SetParent(this.transform, false);

            
            /*GRID*/
            gridGO = new GameObject("SceneGrid");
            
            var grid_MeshFilter = gridGO.AddComponent<MeshFilter>();
            var grid_MeshRenderer = gridGO.AddComponent<MeshRenderer>();
            // The grid reuses the shadow material; like the shadow, its mesh carries only
            // positions and vertex colours.
            grid_MeshRenderer.material = FloorController.GetFloorShadowMaterial();
            gridGO.transform.SetParent(this.transform, false);
        }
    
        /// <summary>
        /// This creates the floor mesh as per the input settings from the scene
        /// </summary>
        public void UpdateSceneEdges(Vector3 sceneDimensions, string floorMaterial, float gridSize) // width = x, height = y, length = z
        {
            var floorArtboard = FloorController.GetFloorArtboard();
            
            MaterialSelector.Value = floorMaterial;

            // The longer of x and z gets MaxFloorArtboardResolution and the other side scales with
            // it. For example, x=10, z=5 gives (10,5)/10*M = (M, M/2), rounded. This needs x or z
            // to be non-zero.
            ArtboardController.BannersInfo[0].artboardResolution = 
                (Vector2Int.RoundToInt(
                    new Vector2(sceneDimensions.x, sceneDimensions.z) /
                    Mathf.Max(sceneDimensions.x, sceneDimensions.z) *
                 Defaults.MaxFloorArtboardResolution));
            
            // An empty or null artboard falls back to the controller's empty value.
            ArtboardController.Value = !string.IsNullOrEmpty(floorArtboard) ? floorArtboard : ProductControllerOptionBannerMulti.GetEmptyValue();

            // The nested callbacks delay the mesh rebuild until both the material and the artboard
            // value have been applied. The closure captures sceneDimensions and gridSize from this
            // call.
            MaterialSelector.ExecuteWhenValueSetted(() =>
            {
                ArtboardController.ExecuteWhenValueSetted(() =>
                {
                    // Meshes made with new Mesh() are not released when replaced, so the previous
                    // ones are destroyed through sharedMesh, which does not create a copy the way
                    // reading mesh would.
                    foreach (var meshGO in new[] { floorGO, shadowGO, gridGO })
                        Destroy(meshGO.GetComponent<MeshFilter>().sharedMesh);
                    floorGO.GetComponent<MeshFilter>().mesh = GenerateMeshFloor(sceneDimensions);
                    shadowGO.GetComponent<MeshFilter>().mesh = GenerateMeshShadow(sceneDimensions);
                    gridGO.GetComponent<MeshFilter>().mesh = GenerateMeshGrid(sceneDimensions, gridSize);
                });
            });
        }

        /// <summary>
        /// Valid only between CreateSceneEdges and DestroySceneEdges, while gridGO is set.
        /// </summary>
        public void SetGridEnabled(bool gridEnabled) => gridGO.SetActive(gridEnabled);

        public void DestroySceneEdges()
        {
            // The floorGO check makes a second call do nothing.
            if (floorGO)
            {
                foreach (var meshGO in new[] { floorGO, shadowGO, gridGO })
                    Destroy(meshGO.GetComponent<MeshFilter>().sharedMesh);
                floorGO = null;
                shadowGO = null;
                gridGO = null;

                Destroy(gameObject);
            }
        }

        #region Geometry

        /// <summary>
        /// The inner rectangle, 0.2 below the floor's top, is black at alpha 0.15. An outer ring
        /// 0.1 wider on every side is fully transparent, so colour interpolation fades the edge.
        /// For x=4, z=2 the inner corners lie at x ±2, z ±1 and the outer ones at ±2.1, ±1.1.
        /// </summary>
        Mesh GenerateMeshShadow(Vector3 sceneDimensions)
        {
            var mfShadow = new Mesh();
            mfShadow.name = "SceneShadow";
            
            var shadowOffset = new Vector3(0,-0.2f,0);
            var halfWidthShadow = new Vector3(0.5f * sceneDimensions.x, 0, 0);
            var halfWidthShadowAlpha = halfWidthShadow + Vector3.right * 0.1f;
            var halfLengthShadow = new Vector3(0, 0, 0.5f * sceneDimensions.z);
            var halfLengthShadowAlpha = halfLengthShadow + Vector3.forward * 0.1f;
            
            var p1 = shadowOffset - halfWidthShadow - halfLengthShadow;
            var p2 = shadowOffset - halfWidthShadow + halfLengthShadow;
            var p3 = shadowOffset + halfWidthShadow + halfLengthShadow;
            var p4 = shadowOffset + halfWidthShadow - halfLengthShadow;
            
            var p1_alpha = shadowOffset - halfWidthShadowAlpha - halfLengthShadowAlpha;
            var p2_alpha = shadowOffset - halfWidthShadowAlpha + halfLengthShadowAlpha;
            var p3_alpha = shadowOffset + halfWidthShadowAlpha + halfLengthShadowAlpha;
            var p4_alpha = shadowOffset + halfWidthShadowAlpha - halfLengthShadowAlpha;

            mfShadow.vertices = new Vector3[]
            {
                p1, p2, p3, p4,
                p1_alpha, p2_alpha, p3_alpha, p4_alpha
            };

            var colorTransparent = new Color(0.000f, 0.000f, 0.000f, 0.000f);
            var colorShadow = new Color(0.000f, 0.000f, 0.000f, 0.150f);
            mfShadow.colors = new Color[]
            {
                colorShadow, colorShadow, colorShadow, colorShadow,
                colorTransparent, colorTransparent, colorTransparent, colorTransparent
            };
            
            // The first pair fills the inner rectangle; each later pair bridges one inner edge to
            // the matching outer edge.
            mfShadow.triangles = new int[]
            {
                0,1,2, 0,2,3,
                0,4,5, 0,5,1,
                1,5,6, 1,6,2,
                2,6,7, 2,7,3,
                3,7,4, 3,4,0
            };
            
            return mfShadow;
        }

        /// <summary>
        /// Box with its top at y=0 and bottom at y=-0.05. It has 24 vertices, four per face, so
        /// each face keeps its own normal, tangent and UVs and the edges stay hard. The face order
        /// is top, +x, -z, +z, -x, bottom.
        /// </summary>
        Mesh GenerateMeshFloor(Vector3 sceneDimensions)
        {
            var mfFloor = new Mesh();
            mfFloor.name = "SceneFloor";
            
            var origin = new Vector3(0, 0, 0);
            var bottomOffset = new Vector3(0, -0.05f, 0);
            var halfWidth = new Vector3(0.5f * sceneDimensions.x, 0, 0);
            var halfLength = new Vector3(0, 0, 0.5f * sceneDimensions.z);
            
            var p1 = origin - halfWidth - halfLength;
            var p2 = origin - halfWidth + halfLength;
            var p3 = origin + halfWidth + halfLength;
            var p4 = origin + halfWidth - halfLength;
            
            var pb1 = bottomOffset - halfWidth - halfLength;
            var pb2 = bottomOffset - halfWidth + halfLength;
            var pb3 = bottomOffset + halfWidth + halfLength;
            var pb4 = bottomOffset + halfWidth - halfLength;

            mfFloor.vertices = new Vector3[]
            {
                p1, p2, p3, p4, p3, pb3, pb4, p4,
                p1, p4, pb4, pb1, p3, p2, pb2, pb3,
                p2, p1, pb1, pb2, pb4, pb1, pb2, pb3
            };

            mfFloor.normals = new Vector3[]
            {
                Vector3.up, Vector3.up, Vector3.up, Vector3.up,
                Vector3.right, Vector3.right, Vector3.right, Vector3.right,
                Vector3.back, Vector3.back, Vector3.back, Vector3.back,
                Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward,
                Vector3.left, Vector3.left, Vector3.left, Vector3.left,
                Vector3.down, Vector3.down, Vector3.down, Vector3.down 
            };
            
            // One tangent per face, with w=1 as the bitangent sign.
            var t_up = new Vector4(0, 0, 1, 1);
            var t_right = new Vector4(0, 0, 1, 1);
            var t_back = new Vector4(0, 1, 0, 1);
            var t_forward = new Vector4(0, -1, 0, 1);
            var t_left = new Vector4(0, 0, 1, 1);
            var t_down = new Vector4(0, 0, 1, 1);

            mfFloor.tangents = new Vector4[]
            {
                t_up, t_up, t_up, t_up,
                t_right, t_right, t_right, t_right,
                t_back, t_back, t_back, t_back,
                t_forward, t_forward, t_forward, t_forward,
                t_left, t_left, t_left, t_left,
                t_down, t_down, t_down, t_down
            };

            var v00 = Vector2.zero;
            var v01 = Vector2.up;
            var v11 = Vector2.one;
            var v10 = Vector2.right;
            
            // The top face spans the 0–1 UV range once, stretched across the floor's full width
            // and length.
            mfFloor.uv = new Vector2[]
            {
                v00, v01, v11, v10,
                v11, v11, v10, v10,
                v00, v10, v10, v00,
                v11, v01, v01, v11,
                v01, v00, v00, v01,
                v10, v00, v01, v11
            };

            // The last face lists its indices in swapped order, reversing its winding so it faces
            // downward.
            mfFloor.triangles = new int[]
            {
                00, 01, 02, 00, 02, 03, //floor
                04, 05, 06, 04, 06, 07, //face1
                08, 09, 10, 08, 10, 11, //face2
                12, 13, 14, 12, 14, 15, //face3
                16, 17, 18, 16, 18, 19, //face4
                20, 22, 21, 20, 23, 22 
            };
            
            return mfFloor;
        }

        /// <summary>
        /// A gridSize of zero or below returns an empty mesh, since the loops below would never
        /// advance. Lines step from one edge to the other inclusively. For example, width 4 with
        /// gridSize 1 gives x = -2, -1, 0, 1, 2, which is five lines. Float accumulation can drop
        /// the final line.
        /// </summary>
        Mesh GenerateMeshGrid(Vector3 sceneDimensions, float gridSize)
        {
            var mfGrid = new Mesh();
            mfGrid.name = "SceneGrid";

            if (gridSize <= 0f)
                return mfGrid;
            
            var lineColorFirst = new Color(0.000f, 0.000f, 0.000f, 0.3f);
            var lineColorSecond = new Color(0.000f, 0.000f, 0.000f, 0.000f);

            var vertices = new List<Vector3>();
            var colors = new List<Color>();
            var triangles = new List<int>();

            var sceneHalfLength = 0.5f * sceneDimensions.z;
            var sceneHalfWidth = 0.5f * sceneDimensions.x;

            for (var xLine = -sceneHalfWidth; xLine <= sceneHalfWidth; xLine += gridSize)
            {
                // Each line uses six vertices 0.001 above the floor top. A centre pair at alpha
                // 0.3 sits between two side pairs 0.02 either side at alpha 0, giving a 0.04-wide
                // line that fades to its edges.
                var c = vertices.Count;
                
                vertices.Add(new Vector3(xLine, 0.001f, sceneHalfLength));
                vertices.Add(new Vector3(xLine, 0.001f, -sceneHalfLength));
                vertices.Add(new Vector3(xLine + 0.02f, 0.001f, sceneHalfLength));
                vertices.Add(new Vector3(xLine + 0.02f, 0.001f, -sceneHalfLength));
                vertices.Add(new Vector3(xLine - 0.02f, 0.001f, sceneHalfLength));
                vertices.Add(new Vector3(xLine - 0.02f, 0.001f, -sceneHalfLength));
                
                colors.Add(lineColorFirst);
                colors.Add(lineColorFirst);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                
                // A quad between the centre pair and the +0.02 pair.
                triangles.Add(c + 0);
                triangles.Add(c + 2);
                triangles.Add(c + 1);
                triangles.Add(c + 1);
                triangles.Add(c + 2);
                triangles.Add(c + 3);

                // A quad between the -0.02 pair and the centre pair.
                triangles.Add(c + 4);
                triangles.Add(c + 0);
                triangles.Add(c + 5);
                triangles.Add(c + 5);
                triangles.Add(c + 0);
                triangles.Add(c + 1);
            }

            // Lines along x, spaced along z; the loop variable steps over the length.
            for (var yLine = -sceneHalfLength; yLine <= sceneHalfLength; yLine += gridSize)
            {
                var c = vertices.Count;

                vertices.Add(new Vector3(sceneHalfWidth,    0.001f, yLine));
                vertices.Add(new Vector3(-sceneHalfWidth,   0.001f, yLine));
                vertices.Add(new Vector3(sceneHalfWidth,    0.001f, yLine-0.02f));
                vertices.Add(new Vector3(-sceneHalfWidth,   0.001f, yLine-0.02f));
                vertices.Add(new Vector3(sceneHalfWidth,    0.001f, yLine+0.02f));
                vertices.Add(new Vector3(-sceneHalfWidth,   0.001f, yLine+0.02f));
                
                colors.Add(lineColorFirst);
                colors.Add(lineColorFirst);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                colors.Add(lineColorSecond);
                
                triangles.Add(c + 0);
                triangles.Add(c + 2);
                triangles.Add(c + 1);
                triangles.Add(c + 1);
                triangles.Add(c + 2);
                triangles.Add(c + 3);

                triangles.Add(c + 4);
                triangles.Add(c + 0);
                triangles.Add(c + 5);
                triangles.Add(c + 5);
                triangles.Add(c + 0);
                triangles.Add(c + 1);
            }

            // The lists are copied into the mesh in this order, vertices before triangles, so
            // every triangle index already refers to an existing vertex.
            mfGrid.vertices = vertices.ToArray();
            mfGrid.colors = colors.ToArray();
            mfGrid.triangles = triangles.ToArray();
            
            return mfGrid;
        }

        #endregion
    }
}
