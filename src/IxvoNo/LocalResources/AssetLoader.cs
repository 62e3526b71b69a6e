using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using IxvoNo.Attributes.LocalResources;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxvoNo.LocalResources
{
	/// <summary>
	/// settings assets from Resources/&lt;path&gt;.json; a field that refers to another asset holds that asset's path, which is followed.
	/// A ScriptableObject without a file is a new one with its defaults; a material is a plain one named after its path.
	/// </summary>
	public static class AssetLoader
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>
		/// customPath, else the type's [ResourcesPath], else its namespace and class name
		/// </summary>
		public static string PathOf(Type type, string customPath = null)
		{
			if (!string.IsNullOrEmpty(customPath))
				return customPath;
			var attribute = (ResourcesPathAttribute)Attribute.GetCustomAttribute(type, typeof(ResourcesPathAttribute), false);
			if (attribute != null)
				return attribute.resourcesPath;
			return (type.Namespace == null ? "" : type.Namespace.Replace('.', '/') + "/") + type.Name;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type type)
		{
			var key = type.FullName + "|" + path;
			if (loaded.TryGetValue(key, out var asset) && asset)
				return asset;

			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				asset = Resources.Load(path, type);
				if (!asset)
				{
					asset = ScriptableObject.CreateInstance(type);
					asset.name = type.Name;
				}
				loaded[key] = asset;
				var json = Resources.Load<TextAsset>(path);
				if (json)
					FollowReferences(asset, JsonDocument.Parse(json.text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).RootElement);
				FillEmptyCollections(asset, 0);
				return asset;
			}

			asset = Resources.Load(path, type);
			// a material asset is its name: a plain material with the default shader
			if (!asset && type == typeof(Material))
				asset = new Material(Shader.Find("Standard")) { name = System.IO.Path.GetFileName(path) };
			if (asset)
				loaded[key] = asset;
			return asset;
		}

		// as Unity's serializer does: a serialized array or list is never null, in the asset and in the structures it holds
		private static void FillEmptyCollections(object target, int depth)
		{
			for (var type = target.GetType(); type != null && type != typeof(ScriptableObject) && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsStatic || field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
						continue;
					var fieldType = field.FieldType;
					var value = field.GetValue(target);
					if (value == null && fieldType.IsArray)
						field.SetValue(target, Array.CreateInstance(fieldType.GetElementType(), 0));
					else if (value == null && fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
						field.SetValue(target, Activator.CreateInstance(fieldType));
					else if (value != null && depth < 5 && fieldType.IsValueType && !fieldType.IsPrimitive && !fieldType.IsEnum
						&& (fieldType.Attributes & TypeAttributes.Serializable) != 0 && fieldType.Assembly != typeof(Object).Assembly)
					{
						FillEmptyCollections(value, depth + 1);
						field.SetValue(target, value);
					}
				}
			}
		}

		// fields of asset types are left out of the JSON reading: each holds the path of the asset it refers to
		private static void FollowReferences(object target, JsonElement json)
		{
			if (json.ValueKind != JsonValueKind.Object)
				return;
			for (var type = target.GetType(); type != null && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsStatic || field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
						continue;
					if (!json.TryGetProperty(field.Name, out var value))
						continue;
					var fieldType = field.FieldType;
					if (typeof(Object).IsAssignableFrom(fieldType) && value.ValueKind == JsonValueKind.String)
						field.SetValue(target, Load(value.GetString(), fieldType));
					else if (fieldType.IsArray && typeof(Object).IsAssignableFrom(fieldType.GetElementType()) && value.ValueKind == JsonValueKind.Array)
					{
						var items = Array.CreateInstance(fieldType.GetElementType(), value.GetArrayLength());
						int i = 0;
						foreach (var item in value.EnumerateArray())
							items.SetValue(item.ValueKind == JsonValueKind.String ? Load(item.GetString(), fieldType.GetElementType()) : null, i++);
						field.SetValue(target, items);
					}
					else if (value.ValueKind == JsonValueKind.Object && !fieldType.IsPrimitive && fieldType.Assembly != typeof(Object).Assembly)
					{
						var nested = field.GetValue(target);
						if (nested == null)
							continue;
						FollowReferences(nested, value);
						if (fieldType.IsValueType)
							field.SetValue(target, nested);
					}
					else if (value.ValueKind == JsonValueKind.Array && field.GetValue(target) is Array array && !fieldType.GetElementType().IsPrimitive)
					{
						int i = 0;
						foreach (var item in value.EnumerateArray())
						{
							if (i >= array.Length)
								break;
							var element = array.GetValue(i);
							if (element != null && item.ValueKind == JsonValueKind.Object)
							{
								FollowReferences(element, item);
								array.SetValue(element, i);
							}
							i++;
						}
					}
				}
			}
		}
	}
}
