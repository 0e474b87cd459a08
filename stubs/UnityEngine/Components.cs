// Stand-in for Unity's rendering components and assets, cameras and gizmos (UnityEngine): a renderer is not rebuilt, these hold their data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The width and height are dropped and no pixels are kept in this stub, unlike Unity,
        /// whose texture has that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Only the texture's name is kept in this stub; the rect and pivot are ignored and the
            // sprite holds no texture. In Unity, the sprite shows that part of the texture around
            // that pivot.
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; m_properties = new Dictionary<string, object>(source.m_properties); name = source.name; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { m_properties[name] = value; }
        public Color GetColor(string name) { return m_properties.TryGetValue(name, out object v) ? (Color)v : Color.white; }
        public void SetTexture(string name, Texture value) { m_properties[name] = value; }
        public Texture GetTexture(string name) { return m_properties.TryGetValue(name, out object v) ? (Texture)v : null; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
        public void SetColor(string name, Color value) { m_properties[name] = value; }
        public Color GetColor(string name) { return m_properties.TryGetValue(name, out object v) ? (Color)v : Color.clear; }
        public void SetTexture(string name, Texture value) { m_properties[name] = value; }
        public void Clear() { m_properties.Clear(); }
        internal void CopyTo(MaterialPropertyBlock other) { other.m_properties.Clear(); foreach (var p in m_properties) other.m_properties[p.Key] = p.Value; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Every mesh in this stub reports the same box of size one at the origin, whereas Unity's
        /// bounds follow the mesh's vertices.
        /// </summary>
        public Bounds bounds { get; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh in this stub returns the shared mesh itself, so a change to it reaches
        /// every filter that shares it. Unity's getter instead gives this filter its own copy on
        /// first access.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] m_shared = new Material[0];
        private MaterialPropertyBlock[] m_blocks = new MaterialPropertyBlock[0];

        // The copies this renderer made itself; per instance (readonly: not copied by Instantiate), so a clone makes its own.
        private readonly List<Material> m_owned = new List<Material>();

        public Material[] sharedMaterials { get { return m_shared.ToArray(); } set { m_shared = value?.ToArray() ?? new Material[0]; } }
        public Material sharedMaterial { get { return m_shared.Length > 0 ? m_shared[0] : null; } set { sharedMaterials = new[] { value }; } }

        /// <summary>The first access makes this renderer's own copies of its materials, as Unity does.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_shared.Length; i++)
                {
                    if (m_shared[i] == null || m_owned.Contains(m_shared[i])) continue;
                    m_shared[i] = new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" };
                    m_owned.Add(m_shared[i]);
                }
                return m_shared.ToArray();
            }
        }

        public Material material { get { Material[] all = materials; return all.Length > 0 ? all[0] : null; } }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (materialIndex >= m_blocks.Length) Array.Resize(ref m_blocks, materialIndex + 1);
            m_blocks[materialIndex] = Copy(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            if (materialIndex < m_blocks.Length && m_blocks[materialIndex] != null) m_blocks[materialIndex].CopyTo(dest); else dest.Clear();
        }

        // A block is replaced, never changed, so clones may share one.
        private static MaterialPropertyBlock Copy(MaterialPropertyBlock properties) { MaterialPropertyBlock b = new MaterialPropertyBlock(); properties.CopyTo(b); return b; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    /// <summary>Scene-view drawing: nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode = GradientMode.Blend;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys.OrderBy(k => k.time).ToArray();
            this.alphaKeys = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            Color c = Interpolate(colorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.white);
            float a = Interpolate(alphaKeys.Select(k => (k.time, new Color(k.alpha, 0, 0, 0))).ToArray(), time, Color.white).r;
            return new Color(c.r, c.g, c.b, a);
        }

        private Color Interpolate((float time, Color value)[] keys, float t, Color none)
        {
            if (keys.Length == 0) return none;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i].value;
                    float span = keys[i].time - keys[i - 1].time;
                    return Color.Lerp(keys[i - 1].value, keys[i].value, span > 0 ? (t - keys[i - 1].time) / span : 1f);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
