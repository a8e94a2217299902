// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// Materials, sprites and renderers hold their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new Vector2(width, height);
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are dropped here, while Unity's texture keeps them as its size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// Texture and pivot are ignored and only the rect is kept, while Unity's sprite also holds
        /// its texture and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public Color color { get; set; } = Color.white;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }

        /// <summary>
        /// The renderer's own copy of its material, made on first use.
        /// </summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    m_Material = m_Material != null ? new Material(m_Material) : new Material();
                    instanced = true;
                }
                return m_Material;
            }
            set => m_Material = value;
        }
    }

    public class MeshRenderer : Renderer { }
}
