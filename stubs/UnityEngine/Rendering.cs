// Stand-in for Unity's rendering types. Nothing is drawn: materials, shaders, textures, meshes,
// renderers, cameras and lights keep the values that the code sets and reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Clamp }
	public enum TextureFormat { ARGB32 = 5 }
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name gives a shader, made on first request and kept; Unity returns null for a shader
		/// it cannot find.
		/// </summary>
		public static Shader Find(string shaderName)
		{
			lock (shaders)
			{
				Shader s;
				if (!shaders.TryGetValue(shaderName, out s))
					shaders[shaderName] = s = new Shader { name = shaderName };
				return s;
			}
		}
		public int renderQueue { get; set; } = 2000;
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		Shader materialShader;
		int queue = -1;

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }

		public Material(Material source)
		{
			materialShader = source.materialShader;
			queue = source.queue;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Material() : this(Shader.Find("Standard")) { }

		internal override Object CloneAsset() { return new Material(this); }

		public Shader shader { get { return materialShader; } set { materialShader = value; } }
		public int renderQueue { get { return queue >= 0 ? queue : materialShader != null ? materialShader.renderQueue : 2000; } set { queue = value; } }
		public int passCount { get { return 1; } }
		public bool SetPass(int pass) { return true; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>A property exists once it is set, or when it is one every shader has.</summary>
		public bool HasProperty(string property)
		{
			return property == "_Color" || property == "_MainTex" || floats.ContainsKey(property) || colors.ContainsKey(property) || textures.ContainsKey(property);
		}

		public float GetFloat(string property) { float v; return floats.TryGetValue(property, out v) ? v : 0f; }
		public void SetFloat(string property, float value) { floats[property] = value; }
		public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }
		public void SetColor(string property, Color value) { colors[property] = value; }
		public Texture GetTexture(string property) { Texture t; return textures.TryGetValue(property, out t) ? t : null; }
		public void SetTexture(string property, Texture value) { textures[property] = value; }
		public Vector2 GetTextureOffset(string property) { Vector2 v; return offsets.TryGetValue(property, out v) ? v : Vector2.zero; }
		public void SetTextureOffset(string property, Vector2 value) { offsets[property] = value; }
		public Vector2 GetTextureScale(string property) { Vector2 v; return scales.TryGetValue(property, out v) ? v : Vector2.one; }
		public void SetTextureScale(string property, Vector2 value) { scales[property] = value; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 8;
		public virtual int height { get; set; } = 8;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] encoded = new byte[0];

		public Texture2D() : this(8, 8) { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		/// <summary>Keeps the bytes (no decoding); true for any non-empty data.</summary>
		public bool LoadImage(byte[] data)
		{
			encoded = data ?? new byte[0];
			return encoded.Length > 0;
		}

		/// <summary>
		/// Returns the loaded bytes as they came, where Unity encodes the pixels.
		/// </summary>
		public byte[] EncodeToPNG() { return encoded; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public bool useMipMap { get; set; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; set; } = new Texture2D();
		public Rect rect { get; set; } = new Rect(0, 0, 8, 8);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		public Vector3[] vertices { get { return verts; } set { verts = value ?? new Vector3[0]; } }
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int vertexCount { get { return verts.Length; } }
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts)
				b.Encapsulate(v);
			bounds = b;
		}

		public void RecalculateNormals() { }
	}

	public class Renderer : Component
	{
		Material own;
		public Material sharedMaterial { get; set; }

		/// <summary>The renderer's own copy of its shared material, made on first use.</summary>
		public Material material
		{
			get
			{
				if (own == null || own != sharedMaterial)
				{
					if (sharedMaterial == null)
						sharedMaterial = new Material(Shader.Find("Standard"));
					// The copy keeps the shared material's name, where Unity appends " (Instance)"
					// to it.
					own = new Material(sharedMaterial);
					sharedMaterial = own;
				}
				return own;
			}
			set
			{
				own = value;
				sharedMaterial = value;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera() { lock (cameras) cameras.Add(this); }

		/// <summary>
		/// Falls back to any enabled, active camera when none is tagged MainCamera, where Unity
		/// returns null.
		/// </summary>
		public static Camera main { get { lock (cameras) return cameras.Find(c => c && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) ?? cameras.Find(c => c && c.enabled && c.gameObject.activeInHierarchy); } }

		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public void Render() { }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// A one-unit box at the position whatever the collider's size, center or radius, unlike
		/// Unity, which bounds the actual shape.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
	}

	/// <summary>Draws nothing.</summary>
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}
}
