// Stand-in for the Unity engine (not Unity's code): rendering reduced to the state a host can show.
// Nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite spriteValue;

        public Sprite sprite
        {
            get => spriteValue;
            set => spriteValue = value;
        }
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// Ignores the texture, rect and pivot and returns an empty sprite; Unity builds the sprite
        /// from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>
        /// Returns a new shader for any name, even one that no shader has, whereas Unity returns
        /// null when the name is not found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public Material material { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>A 2D light: the host shows whether it is on, its intensity and its outer radius.</summary>
    public sealed class Light2D : Behaviour
    {
        [SerializeField] private float intensityValue = 1f;
        [SerializeField] private float outerRadius = 1f;

        public float intensity
        {
            get => intensityValue;
            set => intensityValue = value;
        }

        public float pointLightOuterRadius
        {
            get => outerRadius;
            set => outerRadius = value;
        }
    }
}
