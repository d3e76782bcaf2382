// Stands in for the engine's rendering data: renderers, materials, shaders, textures, meshes, text, animation, cloth.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] bool ownMaterial;

		// The first use gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial != null)
				{
					sharedMaterial = new Material(sharedMaterial);
					sharedMaterial.name += " (Instance)";
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = false; }
		}

		// World box of a unit cube under the transform.
		public Bounds bounds
		{
			get
			{
				// Unity takes this box from the rendered mesh, not from a fixed unit cube.
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class Shader : Object
	{
		internal string[] properties;
		public Shader(string name, params string[] properties) { this.name = name; this.properties = properties; }
	}

	public sealed class Material : Object
	{
		public Shader shader;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public bool HasProperty(string propertyName) { return shader != null && Array.IndexOf(shader.properties, propertyName) >= 0; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; return floats.TryGetValue(propertyName, out f) ? f : 0; }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		/// <summary>
		/// Uploads nothing in this stub; Unity sends the changed pixels to the graphics card.
		/// </summary>
		public void Apply() { }
	}

	public sealed class TextAsset : Object
	{
		string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector4[] tangents = new Vector4[0];
		public int[] triangles = new int[0];
		public int vertexCount { get { return vertices.Length; } }
	}

	public sealed class InteractiveCloth : Behaviour { }

	public sealed class Animator : Behaviour
	{
		[NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
		/// <summary>
		/// Only stored here, with no state machine reading it as Unity's Animator does.
		/// </summary>
		public void SetBool(string name, bool value) { bools[name] = value; }
	}

	public sealed class AnimationClip : Object { }

	public sealed class AnimationState
	{
		public AnimationClip clip;
		public string name;
	}

	public sealed class Animation : Behaviour
	{
		public AnimationClip clip;
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationClip c;
				if (!clips.TryGetValue(name, out c)) return null;
				AnimationState s = new AnimationState();
				s.clip = c;
				s.name = name;
				return s;
			}
		}

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
		/// <summary>
		/// Plays nothing in this stub; the result only tells whether a default clip is set.
		/// </summary>
		public bool Play() { return clip != null; }
		/// <summary>
		/// Does nothing here, where Unity stops every playing animation state.
		/// </summary>
		public void Stop() { }
	}
}
