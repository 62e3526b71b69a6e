/*
 * builds product templates locally instead of loading asset bundles. The bank reports every
 * product set as cached and available, asks the server only for the product list and each
 * product's name, and answers thumbnail requests with a blank texture. BuildTemplate makes each
 * template under one inactive holder. AddOption then adds one option component for each name in
 * the catalogue's list for that product, or in DefaultOptions when the catalogue has none. Options
 * go on in list order, and some read what earlier ones left on the template: BannerMulti checks
 * for a curved panel constructor, and the bend options resize the shared collider.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.RootInterfaces;
using IxvoNo.SceneControllers;
using IxvoNo.DTS;
using IxvoNo.Graphics;
using BelnoMex.Products;
using UnityEngine;

namespace IxvoNo.ProductsBank
{
	/// <summary>
	/// the products bank without asset bundles: the catalogue comes from the server (Data.Products, Data.Categories), and each product's
	/// template is a blank placeholder built here: a 1 m box collider, a ProductController, a sizer, two snapping points at its
	/// sides and the two stacking switches (may hold others: off; stands on others: on)
	/// </summary>
	public class LocalProductsBank : ProductsBankBase, IProductsBank
	{
		/// <summary>
		/// the IDs under which the template's options are found; Sizer and PartialSizer both use
		/// the sizer ID.
		/// </summary>
		public const string SizerOptionId = "size";
		public const string SnappingOptionId = "snapping";
		public const string HostsOthersOptionId = "hostsOthers";
		public const string StandsOnOthersOptionId = "standsOnOthers";
		/// <summary>
		/// the edge in pixels of the blank square thumbnail that each product gets.
		/// </summary>
		private const int ThumbnailSize = 64;

		/// <summary>
		/// no downloads take place, so progress stays null; the event starts with an empty handler,
		/// so raising it needs no null check.
		/// </summary>
		public event Action OnDownloadProgressChanged = () => { };
		public float? CurrentDownloadProgress => null;

		/// <summary>
		/// BuildTemplate creates it on first use and keeps it inactive, so templates under it
		/// neither render nor run their updates.
		/// </summary>
		private GameObject templatesHolder;

		private void Start()
		{
			UpdateProducts();
		}

		/// <summary>
		/// templates are built on demand from the server's list, so every requested set counts as
		/// cached, an empty one included.
		/// </summary>
		public override bool AvailableInCache(HashSet<Guid> productIds)
		{
			return true;
		}

		/// <summary>
		/// each product in the server list becomes its id passed through NormalizeProductId; a list
		/// with no products resolves to an empty list, and a failed request rejects with the same
		/// exception.
		/// </summary>
		public IPromise<List<string>> GetAllAvailableBundleIds()
		{
			var result = new Deferred<List<string>>();
			Root.Root.Data.Products.GetAll()
				.Done(list => result.Resolve(list.products == null ? new List<string>() : list.products.ConvertAll(p => NormalizeProductId(p.id.ToString()))))
				.Fail(ex => result.Reject(ex));
			return result;
		}

		/// <summary>
		/// there are no bundles to fetch, so the required list is ignored and the mode resolves at
		/// once as online.
		/// </summary>
		protected override IPromise<BundlePackMode> UpdateProductsInternal(List<Guid> requiredProducts)
		{
			return Deferred<BundlePackMode>.Resolved(BundlePackMode.Online);
		}

		/// <summary>
		/// answers true without checking, so no missing-product error is ever sent, whatever the
		/// flag says.
		/// </summary>
		protected override IPromise<bool> CheckProductsAvailability(List<Guid> productIds, bool sendErrorAboutMissingProduct)
		{
			return Deferred<bool>.Resolved(true);
		}

		/// <summary>
		/// asks the server for the product's record and builds the template from it; a record with
		/// an empty name gives a template named after the GUID, and a failed lookup rejects the
		/// result.
		/// </summary>
		protected override IPromise<ProductController> LoadProductFromBundle(Guid productId)
		{
			var result = new Deferred<ProductController>();
			Root.Root.Data.Products.GetById(productId)
				.Done(info => result.Resolve(BuildTemplate(productId, string.IsNullOrEmpty(info.name) ? productId.ToString() : info.name)))
				.Fail(ex => result.Reject(ex));
			return result;
		}

		/// <summary>
		/// a new 64 × 64 RGB texture without mipmaps and with no pixels set; each call makes
		/// another one.
		/// </summary>
		protected override IPromise<Texture2D> LoadProductThumbnail(Guid productId)
		{
			return Deferred<Texture2D>.Resolved(new Texture2D(ThumbnailSize, ThumbnailSize, TextureFormat.RGB24, false));
		}

		/// <summary>
		/// the collider is a 1 m cube whose centre is raised by half its height, so its base sits
		/// on the template's origin; the controller gets the normalized id.
		/// </summary>
		private ProductController BuildTemplate(Guid productId, string productName)
		{
			// the holder is parented without keeping its world position, so it takes the bank's
			// transform; being inactive, it keeps every template beneath it inactive in the
			// hierarchy.
			if (!templatesHolder)
			{
				templatesHolder = new GameObject("ProductTemplates");
				templatesHolder.SetActive(false);
				templatesHolder.transform.SetParent(transform, false);
			}

			var template = new GameObject(productName);
			template.transform.SetParent(templatesHolder.transform, false);
			var collider = template.AddComponent<BoxCollider>();
			collider.size = Vector3.one;
			collider.center = new Vector3(0, 0.5f, 0);

			var controller = template.AddComponent<ProductController>();
			controller.ID = NormalizeProductId(productId);

			// when the catalogue asset, its entry for this product or that entry's options list is
			// missing, DefaultOptions is used.
			var declared = Root.Root.LocalResources.GetScriptableObject<ProductOptionsLister>()?.Find(productId);
			var options = declared?.options ?? DefaultOptions;
			// order matters, because an option listed later can read or overwrite what an earlier
			// one set, as FitCollider replaces the 1 m box.
			foreach (var option in options)
				AddOption(template, collider, option, declared);

			return controller;
		}

		/// <summary>
		/// the set used when the catalogue declares nothing for a product.
		/// </summary>
		private static readonly List<string> DefaultOptions = new List<string> { "Sizer", "SnappingSwitcher", "ThingsJumpOnMeSwitcher", "IJumpOnThingsSwitcher" };

		/// <summary>
		/// one option component of the template, as the catalogue (ProductOptionsLister) names it
		/// </summary>
		private static void AddOption(GameObject template, BoxCollider collider, string option, ProductOptionsLister.ProductOptions declared)
		{
			switch (option)
			{
				case "Sizer":
					var sizer = template.AddComponent<ProductControllerOptionSizer>();
					sizer.ID = SizerOptionId;
					sizer.NameKey = new LocalizationKeyKeeper("Size");
					// InitialSize equals the 1 m collider's size.
					sizer.InitialSize = Vector3.one;
					sizer.ScaleByX = sizer.ScaleByY = sizer.ScaleByZ = true;
					break;
				case "PartialSizer":
					var partialSizer = template.AddComponent<ProductControllerOptionPartialSizer>();
					partialSizer.ID = SizerOptionId;
					partialSizer.NameKey = new LocalizationKeyKeeper("Size");
					partialSizer.InitialSize = Vector3.one;
					// X and Y scale while Z keeps its default settings; the plinth part is given
					// as an exclusion filtered to X and Z.
					partialSizer.AxisXSettings = partialSizer.AxisYSettings = new ProductControllerOptionPartialSizer.AxisSettings { Scale = true };
					partialSizer.TransformToScale = template.transform;
					partialSizer.Exclusions = new[]
					{
						new ProductControllerOptionPartialSizer.Exclusion { exclusionTransform = Part(template.transform, "Plinth", true), axisApplyFilter = AxisUsed.X | AxisUsed.Z }
					};
					break;
				case "SnappingSwitcher":
					var snapping = template.AddComponent<ProductControllerOptionSnappingSwitcher>();
					snapping.ID = SnappingOptionId;
					snapping.NameKey = new LocalizationKeyKeeper("Snapping");
					snapping.DefaultValue = true;
					// the points at x = ±0.5 lie on the 1 m box's left and right faces at floor
					// level; they stay at ±0.5 even if a later option widens the box.
					snapping.SnappingPoints = new List<Transform> { SnapPoint(template, "SnapLeft", -0.5f), SnapPoint(template, "SnapRight", 0.5f) };
					break;
				case "ThingsJumpOnMeSwitcher":
					// the stacking switches get only an ID here; everything else keeps the
					// component's defaults.
					template.AddComponent<ProductControllerOptionThingsJumpOnMeSwitcher>().ID = HostsOthersOptionId;
					break;
				case "IJumpOnThingsSwitcher":
					template.AddComponent<ProductControllerOptionIJumpOnThingsSwitcher>().ID = StandsOnOthersOptionId;
					break;
				case "Color":
					var color = template.AddComponent<ProductControllerOptionColor>();
					color.ID = "color";
					color.NameKey = new LocalizationKeyKeeper("Colour");
					color.TargetRenderers = new Renderer[] { Body(template) };
					// each declared string that TryStringToVector3 parses gives a colour with x, y
					// and z as red, green and blue; a string that fails gives white, so there is
					// one colour per entry, and none when nothing is declared.
					color.PredefinedColors = (declared?.colors ?? new List<string>())
						.ConvertAll(x => Serializator.TryStringToVector3(x, out var rgb) ? new Color(rgb.x, rgb.y, rgb.z) : Color.white).ToArray();
					break;
				case "MaterialSwitcher":
					var materials = template.AddComponent<ProductControllerOptionMaterialSwitcher>();
					materials.ID = "material";
					materials.NameKey = new LocalizationKeyKeeper("Material");
					// Body reuses an existing Body child, so Color and MaterialSwitcher on one
					// template act on the same renderer.
					materials.TargetRenderer = Body(template);
					// each declared name becomes an option with its own Standard-shader material
					// named after it, and with the name as its localization key.
					materials.Materials = (declared?.materials ?? new List<string>()).ConvertAll(x => new ProductControllerOptionMaterialSwitcher.Option
					{
						NameKey = new LocalizationKeyKeeper(x),
						TargetMaterial = new Material(Shader.Find("Standard")) { name = x }
					}).ToArray();
					// the first option is the default; with none declared, the default key is
					// null.
					materials.DefaultMaterialKey = materials.Materials.Length > 0 ? materials.Materials[0].NameKey : null;
					break;
				case "PanelCurvedConstructor":
					var panels = template.AddComponent<ProductControllerOptionPanelCurvedConstructor>();
					panels.ID = "panels";
					// the panels holder is a visible part, so its MeshRenderer can carry a curved
					// banner later; its MeshBaker recalculates UVs on both axes.
					var panelsHolder = Part(template.transform, "Panels", true);
					var baker = panelsHolder.gameObject.AddComponent<MeshBaker>();
					baker.recalculateUVX = baker.recalculateUVY = true;
					panels.MeshBakers = new[] { baker };
					// three quad elements of 1 × 1, 1 × 0.5 and 0.05 × 1, each 0.05 thick in its
					// collider.
					panels.FullHeightElement = PanelElement(panelsHolder, "FullHeightElement", new Vector3(1, 1, 0.05f));
					panels.HalfHeightElement = PanelElement(panelsHolder, "HalfHeightElement", new Vector3(1, 0.5f, 0.05f));
					panels.JunctionElement = PanelElement(panelsHolder, "JunctionElement", new Vector3(0.05f, 1, 0.05f));
					// the product's own collider is handed over to follow the panel size, so the 1
					// m box is not the final size for this option.
					panels.ProductColliderToAdjustWithSize = collider;
					panels.CurveRadius = 3;
					// across: 3 panels by default and at most 9; high: 2 by default and at most 3.
					panels.AxisXSettings = new ProductControllerOptionPanelCurvedConstructor.AxisSettings { Resize = true, DefaultSize = 3, MaxSize = 9, NameKey = new LocalizationKeyKeeper("PanelsAcross") };
					panels.AxisYSettings = new ProductControllerOptionPanelCurvedConstructor.AxisSettings { Resize = true, DefaultSize = 2, MaxSize = 3, NameKey = new LocalizationKeyKeeper("PanelsHigh") };
					break;
				case "BendedMesh":
					var bended = template.AddComponent<ProductControllerOptionBendedMesh>();
					bended.ID = "bend";
					bended.NameKey = new LocalizationKeyKeeper("Bend");
					// the bend runs from -90° to 90° in 5° steps, 37 values in all.
					bended.MinValue = -90;
					bended.MaxValue = 90;
					bended.StepValue = 5;
					bended.MeshHeight = 2;
					bended.MeshLength = 3;
					bended.MeshFilterForBendedMesh = Part(template.transform, "BendedPanel", true).GetComponent<MeshFilter>();
					// the edge markers are bare transforms; only the panel and the strip are
					// visible.
					bended.LeftEdgeTransform = Part(template.transform, "LeftEdge", false);
					bended.RightEdgeTransform = Part(template.transform, "RightEdge", false);
					bended.StripElement = Part(template.transform, "Strip", true);
					bended.StripElementsCount = 3;
					bended.StripElementHeight = 0.1f;
					// the product box becomes 3 × 2 × 0.1 with its centre at y = 1, matching the
					// unbent panel.
					FitCollider(collider, bended.MeshLength, bended.MeshHeight);
					break;
				case "BendedMeshWithTubes":
					var tubes = template.AddComponent<ProductControllerOptionBendedMeshWithTubes>();
					tubes.ID = "bendTubes";
					tubes.NameKey = new LocalizationKeyKeeper("Bend");
					tubes.MinValue = -90;
					tubes.MaxValue = 90;
					tubes.StepValue = 5;
					// both ends of the panel default to 2 high and can grow to 3; the collider is
					// fitted to the default height.
					tubes.MeshHeightDefault1 = tubes.MeshHeightDefault2 = 2;
					tubes.MeshHeightMax1 = tubes.MeshHeightMax2 = 3;
					tubes.MeshLength = 3;
					tubes.TubeRadius = 0.03f;
					tubes.MeshFilterForBendedMesh = Part(template.transform, "BendedPanel", true).GetComponent<MeshFilter>();
					tubes.MeshFilterForTopTubeMesh = Part(template.transform, "TopTube", true).GetComponent<MeshFilter>();
					tubes.MeshFilterForBottomTubeMesh = Part(template.transform, "BottomTube", true).GetComponent<MeshFilter>();
					tubes.LeftEdgeTransform = Part(template.transform, "LeftEdge", false);
					tubes.RightEdgeTransform = Part(template.transform, "RightEdge", false);
					FitCollider(collider, tubes.MeshLength, tubes.MeshHeightDefault1);
					break;
				case "BannerMulti":
					var banner = template.AddComponent<ProductControllerOptionBannerMulti>();
					banner.ID = "banner";
					// true only when PanelCurvedConstructor came earlier in the option list; if it
					// is listed after BannerMulti, the banner takes the flat path.
					bool curved = template.GetComponent<ProductControllerOptionPanelCurvedConstructor>();
					banner.BannersInfo = new List<ProductControllerOptionBannerMulti.BannerInfo>
					{
						new ProductControllerOptionBannerMulti.BannerInfo
						{
							// when curved, the banner uses the Panels renderer with a 256 × 256
							// artboard that scales with axes X and Y and has no mirror; when flat,
							// it uses a BannerSurface part with a fixed 512 × 1024 artboard and a
							// back mirror.
							bannerRenderer = curved ? template.transform.Find("Panels").GetComponent<MeshRenderer>() : Part(template.transform, "BannerSurface", true).GetComponent<MeshRenderer>(),
							artboardResolution = curved ? new Vector2(256, 256) : new Vector2(512, 1024),
							ArtboardWidthScaledWith = curved ? ProductControllerOptionBannerMulti.BannerInfo.ScaleMode.AxisX : ProductControllerOptionBannerMulti.BannerInfo.ScaleMode.None,
							ArtboardHeightScaledWith = curved ? ProductControllerOptionBannerMulti.BannerInfo.ScaleMode.AxisY : ProductControllerOptionBannerMulti.BannerInfo.ScaleMode.None,
							mirrors = curved ? null : new List<ProductControllerOptionBannerMulti.BannerArtboardImageMirror> { BackMirror(template) }
						}
					};
					break;
				default:
					// an unknown name is logged and skipped, and the template is still built with
					// the other options.
					Debug.LogError("unknown product option " + option);
					break;
			}
		}

		/// <summary>
		/// the banner's back side, which shows a down-scaled copy of the artwork (its fields are private: set as the inspector would)
		/// </summary>
		private static ProductControllerOptionBannerMulti.BannerArtboardImageMirror BackMirror(GameObject template)
		{
			// the fields are set by reflection by name, so if either field is renamed, GetField
			// returns null and SetValue throws.
			var mirror = new ProductControllerOptionBannerMulti.BannerArtboardImageMirror();
			void Set(string field, object value) => typeof(ProductControllerOptionBannerMulti.BannerArtboardImageMirror)
				.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(mirror, value);
			// the mirror draws through the renderer of its own BannerBack part, into that
			// material's _MainTex slot.
			Set("renderer", Part(template.transform, "BannerBack", true).GetComponent<MeshRenderer>());
			Set("textureName", "_MainTex");
			return mirror;
		}

		/// <summary>
		/// the product's box around its unbent panel
		/// </summary>
		private static void FitCollider(BoxCollider collider, float length, float height)
		{
			// the box is 0.1 thick and its base stays on the origin: length 3 and height 2 give
			// size (3, 2, 0.1) and centre (0, 1, 0).
			collider.size = new Vector3(length, height, 0.1f);
			collider.center = new Vector3(0, height * 0.5f, 0);
		}

		/// <summary>
		/// the visible body of the template (the renderer that colour and material options change)
		/// </summary>
		private static MeshRenderer Body(GameObject template)
		{
			// a Body made by an earlier option is reused instead of adding a second one.
			var body = template.transform.Find("Body");
			if (!body)
				body = Part(template.transform, "Body", true);
			return body.GetComponent<MeshRenderer>();
		}

		private static Transform Part(Transform parent, string partName, bool visible)
		{
			// parented without keeping its world position, so the part sits at its parent's
			// origin.
			var part = new GameObject(partName).transform;
			part.SetParent(parent, false);
			if (visible)
			{
				// a visible part gets an empty mesh and its own Standard material, both named
				// after it, for options to fill in; an invisible part is a bare transform.
				part.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { name = partName };
				part.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = partName };
			}
			return part;
		}

		private static BoxCollider PanelElement(Transform holder, string elementName, Vector3 size)
		{
			var element = Part(holder, elementName, true);
			// a quad of width size.x and height size.y in the XY plane, with its base centred on
			// the element's origin: size (1, 0.5, 0.05) gives corners (-0.5, 0), (0.5, 0), (0.5,
			// 0.5) and (-0.5, 0.5), with UVs running from 0 to 1 across both axes.
			element.GetComponent<MeshFilter>().mesh = new Mesh
			{
				name = elementName,
				vertices = new[] { new Vector3(-size.x, 0, 0) * 0.5f, new Vector3(size.x * 0.5f, 0, 0), new Vector3(size.x * 0.5f, size.y, 0), new Vector3(-size.x * 0.5f, size.y, 0) },
				uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up },
				triangles = new[] { 0, 2, 1, 0, 3, 2 }
			};
			// the element's collider takes the full size, thickness included, and is what the
			// constructor receives as the element.
			var box = element.gameObject.AddComponent<BoxCollider>();
			box.size = size;
			return box;
		}

		private static Transform SnapPoint(GameObject template, string pointName, float x)
		{
			var point = new GameObject(pointName).transform;
			point.SetParent(template.transform, false);
			// a bare transform on the template's X axis at floor level.
			point.localPosition = new Vector3(x, 0, 0);
			return point;
		}
	}
}
