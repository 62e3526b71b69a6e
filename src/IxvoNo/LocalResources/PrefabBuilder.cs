#pragma warning disable SYSLIB0050 // the [NonSerialized] flag is what Unity reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IxvoNo.LocalResources
{
	/// <summary>
	/// builds a prefab from its type: the component on a root object, each serialized Component-typed field filled with a
	/// child object of that type, recursively; PrefabRecipes then adds what the types don't say. Prefabs live under an
	/// inactive holder, so their Awake/Start run only in the instances.
	/// </summary>
	internal static class PrefabBuilder
	{
		private const int MaxDepth = 6;
		private static readonly Vector2 DefaultSize = new Vector2(100f, 30f);
		private static GameObject holder;
		private static Sprite placeholderSprite;
		private static Texture2D placeholderTexture;

		private static Transform Holder
		{
			get
			{
				if (!holder)
				{
					holder = new GameObject("Prefabs");
					holder.SetActive(false);
					Object.DontDestroyOnLoad(holder);
				}
				return holder.transform;
			}
		}

		public static Component Build(Type type, Func<Type, Component> getPrefab)
		{
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
				return null;
			var component = MakeComponent(type, type.Name, Holder, 0);
			PrefabRecipes.Apply(component, getPrefab);
			return component;
		}

		internal static GameObject NewObject(string name, Transform parent)
		{
			var gameObject = new GameObject(name, typeof(RectTransform));
			gameObject.transform.SetParent(parent, false);
			((RectTransform)gameObject.transform).sizeDelta = DefaultSize;
			return gameObject;
		}

		internal static Component MakeComponent(Type type, string name, Transform parent, int depth)
		{
			if (type == null || depth > MaxDepth)
				return null;
			var gameObject = NewObject(name, parent);
			var component = gameObject.GetComponent(type) ?? gameObject.AddComponent(type);
			if (component == null)
				return null;
			AddEngineParts(component);
			Fill(component, depth);
			return component;
		}

		// the inner parts of engine components that the program's code relies on
		private static void AddEngineParts(Component component)
		{
			var transform = component.transform;
			if (component is InputField inputField)
			{
				inputField.textComponent = NewObject("Text", transform).AddComponent<Text>();
				inputField.placeholder = NewObject("Placeholder", transform).AddComponent<Text>();
			}
			if (component is ScrollRect scrollRect)
			{
				scrollRect.viewport = (RectTransform)NewObject("Viewport", transform).transform;
				scrollRect.content = (RectTransform)NewObject("Content", scrollRect.viewport).transform;
			}
			if (component is Toggle toggle)
				toggle.graphic = NewObject("Checkmark", transform).AddComponent<Image>();
			if (component is Selectable selectable && !selectable.targetGraphic)
				selectable.targetGraphic = component.GetComponent<Graphic>() ?? component.gameObject.AddComponent<Image>();
		}

		private static void Fill(Component component, int depth)
		{
			foreach (var field in ProgramFields(component.GetType()))
			{
				var current = field.GetValue(component);
				if (current is Object existing && existing)
					continue;
				var value = Make(field, component, current, depth);
				if (value != null)
					field.SetValue(component, value);
			}
		}

		// serialized fields that the program's own classes declare, base classes included
		internal static IEnumerable<FieldInfo> ProgramFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsInitOnly && !field.IsLiteral && (field.Attributes & FieldAttributes.NotSerialized) == 0
						&& (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
						&& !typeof(Delegate).IsAssignableFrom(field.FieldType))
						yield return field;
		}

		private static object Make(FieldInfo field, Component owner, object current, int depth)
		{
			var type = field.FieldType;
			var parent = owner.transform;
			if (type == typeof(GameObject))
				return NewObject(field.Name, parent);
			if (type == typeof(RectTransform) || type == typeof(Transform))
				return NewObject(field.Name, parent).transform;
			if (typeof(Component).IsAssignableFrom(type))
				return MakeComponent(ConcreteType(type, field.Name), field.Name, parent, depth + 1);
			if (type == typeof(Sprite))
				return PlaceholderSprite;
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return PlaceholderTexture;
			if (type == typeof(Material))
				return new Material(Shader.Find("UI/Default"));
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
				return AssetLoader.Load(AssetLoader.PathOf(type), type);
			if (type.IsArray && current == null)
			{
				var elementType = type.GetElementType();
				if (typeof(Component).IsAssignableFrom(elementType) && !typeof(Transform).IsAssignableFrom(elementType))
				{
					var items = Array.CreateInstance(elementType, 1);
					items.SetValue(MakeComponent(ConcreteType(elementType, field.Name), field.Name + "0", parent, depth + 1), 0);
					return items;
				}
				return Array.CreateInstance(elementType, 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && current == null)
				return Activator.CreateInstance(type);
			if (type == typeof(Color) && ((Color)current).a == 0f)
				return field.Name.IndexOf("warning", StringComparison.OrdinalIgnoreCase) >= 0 ? Color.red : Color.white;
			return null;
		}

		// a concrete type for a field whose type is abstract
		internal static Type ConcreteType(Type type, string fieldName)
		{
			if (typeof(LayoutGroup).IsAssignableFrom(type) && type.IsAbstract)
				return fieldName == "rightGroup" ? typeof(GridLayoutGroup) : typeof(VerticalLayoutGroup);
			if (!type.IsAbstract)
				return type;
			if (type.IsAssignableFrom(typeof(Text)))
				return typeof(Text);
			if (type.IsAssignableFrom(typeof(Image)))
				return typeof(Image);
			if (type.IsAssignableFrom(typeof(Button)))
				return typeof(Button);
			if (type.Name == "RoundButton")
				return type.Assembly.GetType(type.Namespace + ".ReportBug") ?? FirstConcrete(type);
			return FirstConcrete(type);
		}

		internal static Type FirstConcrete(Type type)
		{
			Type best = null;
			foreach (var candidate in type.Assembly.GetTypes())
				if (!candidate.IsAbstract && !candidate.IsGenericTypeDefinition && type.IsAssignableFrom(candidate)
					&& (best == null || Depth(candidate) < Depth(best) || (Depth(candidate) == Depth(best) && string.CompareOrdinal(candidate.FullName, best.FullName) < 0)))
					best = candidate;
			return best;
		}

		internal static int Depth(Type type)
		{
			int depth = 0;
			for (var t = type; t != null; t = t.BaseType)
				depth++;
			return depth;
		}

		private static Texture2D PlaceholderTexture
		{
			get
			{
				if (!placeholderTexture)
				{
					placeholderTexture = new Texture2D(2, 2) { name = "Placeholder" };
					placeholderTexture.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
					placeholderTexture.Apply();
				}
				return placeholderTexture;
			}
		}

		private static Sprite PlaceholderSprite =>
			placeholderSprite ? placeholderSprite
				: placeholderSprite = Sprite.Create(PlaceholderTexture, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
	}
}
