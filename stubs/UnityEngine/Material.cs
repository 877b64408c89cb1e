// Stand-in for UnityEngine.Material (Unity engine): a shader with a real property store (colours,
// floats, vectors, textures with their offsets and scales, by property id), keywords and a render
// queue. A property "exists" once it has been set (or copied from another material): with no shader
// source here, there is no other list of a shader's properties. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// The render queue of a shader with no Queue tag (the engine's "Geometry").
		const int DefaultQueue = 2000;

		Shader m_Shader;
		Dictionary<int, Color> colors = new Dictionary<int, Color>();
		Dictionary<int, float> floats = new Dictionary<int, float>();
		Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> scales = new Dictionary<int, Vector2>();
		string[] keywords = new string[0];
		int customQueue = -1;

		// A blank material asset (what a load of missing art gives).
		Material()
		{
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		// A copy of the source's name, shader and every property.
		public Material(Material source)
		{
			name = source.name;
			CopyFrom(source);
		}

		void CopyFrom(Material source)
		{
			m_Shader = source.m_Shader;
			colors = new Dictionary<int, Color>(source.colors);
			floats = new Dictionary<int, float>(source.floats);
			vectors = new Dictionary<int, Vector4>(source.vectors);
			textures = new Dictionary<int, Texture>(source.textures);
			offsets = new Dictionary<int, Vector2>(source.offsets);
			scales = new Dictionary<int, Vector2>(source.scales);
			keywords = (string[])source.keywords.Clone();
			customQueue = source.customQueue;
		}

		// Instantiate copies the property store too.
		internal override Object CloneObject()
		{
			Material copy = (Material)base.CloneObject();
			copy.CopyFrom(this);
			return copy;
		}

		public Shader shader {
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public Color color {
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture {
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale {
			get {
				Vector2 scale;
				return scales.TryGetValue(Shader.PropertyToID("_MainTex"), out scale) ? scale : Vector2.one;
			}
			set { SetTextureScale("_MainTex", value); }
		}

		public string[] shaderKeywords {
			get { return (string[])keywords.Clone(); }
			set { keywords = value == null ? new string[0] : (string[])value.Clone(); }
		}

		public int renderQueue {
			get { return customQueue >= 0 ? customQueue : DefaultQueue; }
			set { customQueue = value; }
		}

		public bool HasProperty(string propertyName)
		{
			return HasProperty(Shader.PropertyToID(propertyName));
		}

		public bool HasProperty(int nameID)
		{
			return colors.ContainsKey(nameID) || floats.ContainsKey(nameID) || vectors.ContainsKey(nameID)
				|| textures.ContainsKey(nameID) || offsets.ContainsKey(nameID) || scales.ContainsKey(nameID);
		}

		// Colours and vectors share their storage, as in the engine.

		public Color GetColor(string propertyName)
		{
			return GetColor(Shader.PropertyToID(propertyName));
		}

		public Color GetColor(int nameID)
		{
			Color c;
			if (colors.TryGetValue(nameID, out c)) {
				return c;
			}
			Vector4 v;
			return vectors.TryGetValue(nameID, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string propertyName, Color color)
		{
			SetColor(Shader.PropertyToID(propertyName), color);
		}

		public void SetColor(int nameID, Color color)
		{
			vectors.Remove(nameID);
			colors[nameID] = color;
		}

		public void SetVector(string propertyName, Vector4 vector)
		{
			int id = Shader.PropertyToID(propertyName);
			colors.Remove(id);
			vectors[id] = vector;
		}

		public void SetFloat(string propertyName, float value)
		{
			floats[Shader.PropertyToID(propertyName)] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(Shader.PropertyToID(propertyName), out t) ? t : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures[Shader.PropertyToID(propertyName)] = texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			offsets[Shader.PropertyToID(propertyName)] = offset;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			scales[Shader.PropertyToID(propertyName)] = scale;
		}

		// Readies a pass for drawing with GL; a blank shader has no pass to ready.
		public bool SetPass(int pass)
		{
			return false;
		}
	}
}
