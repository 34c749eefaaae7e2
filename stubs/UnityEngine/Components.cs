// Stand-in for Unity's rendering, sound and GUI parts. Nothing is drawn or played: each part only holds its state
// (text, colour, enabled, playing, emitted count), and GUI.Box keeps what it would draw this frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> properties = new Dictionary<string, Color>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, Color>(source.properties);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string propertyName) { Color v; return properties.TryGetValue(propertyName, out v) ? v : Color.white; }
        public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
        /// <summary>
        /// Always 0, unlike Unity, which returns the material's float property.
        /// </summary>
        public float GetFloat(string propertyName) { return 0f; }
    }

    // Like Unity, .material gives this renderer its own copy of the shared material on first use.
    public class Renderer : Component
    {
        Material _material = new Material();
        bool ownsMaterial;

        public bool enabled { get; set; } = true;
        public Material material
        {
            get
            {
                if (!ownsMaterial) { _material = new Material(_material); ownsMaterial = true; }
                return _material;
            }
            set { _material = value; ownsMaterial = true; }
        }

        internal override Component copy()
        {
            var c = (Renderer)base.copy();
            c.ownsMaterial = false;
            return c;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }

        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }
    }

    public sealed class Light : Behaviour
    {
        public float range { get; set; } = 10f;
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, since nothing is played; in Unity it clears once the
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        /// <summary>
        /// Does nothing, where Unity plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { isPlaying = false; }
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; }
        public int emitted { get; private set; }

        public void Emit() { emitted++; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class GUIElement : Behaviour { }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public sealed class GUITexture : GUIElement
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset { get; set; }
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    public class TextAsset : Object
    {
        /// <summary>
        /// Always empty, unlike Unity, which gives the asset's file contents.
        /// </summary>
        public string text { get { return ""; } }
    }

    public sealed class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
    }

    public class GUI
    {
        // What OnGUI drew this frame, for the host to print.
        public static readonly List<string> drawn = new List<string>();

        public static int depth { get; set; }
        public static void Box(Rect position, string text, GUIStyle style) { drawn.Add(text); }
    }
}
