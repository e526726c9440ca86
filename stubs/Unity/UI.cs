// Stand-in for the Unity engine's UI (UnityEngine.Canvas, RectTransform, UnityEngine.UI.Graphic, RawImage):
// plain data holders for the mod's calls; nothing is drawn; not the engine.
namespace UnityEngine
{
    /// <summary>
    /// Canvas, RectTransform and Graphic settings are kept as plain properties, and changing them
    /// has no effect on layout; the default canvas material is built from the "UI/Default" shader
    /// and then kept in a static field.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    // UI objects carry a RectTransform, as in Unity.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static Material defaultMaterial;

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        public static Material GetDefaultCanvasMaterial() => defaultMaterial ? defaultMaterial
            : defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
