// Stand-in for Unity's rendering components: Material, Mesh, MeshFilter, the renderers, Canvas, Camera,
// ParticleSystem, Collider2D and Gizmos. Nothing is drawn: they hold what the scripts set.
namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        /// <summary>
        /// The value is dropped, so a shader property set here cannot be read back, unlike on a
        /// Unity material.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Mesh : Object { }
    public class MeshFilter : Component { public Mesh mesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material[] materials = new Material[0];
    }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public Color startColor = Color.white, endColor = Color.white; }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour { public RenderMode renderMode; }

    public class Camera : Behaviour { public float orthographicSize = 5; }

    public class ParticleSystem : Component
    {
        float duration = 5;
        public struct MainModule
        {
            internal ParticleSystem system;
            public float duration { get => system.duration; set => system.duration = value; }
        }
        public MainModule main => new MainModule { system = this };
        /// <summary>
        /// Nothing plays or is emitted here. Only duration is kept, through main.
        /// </summary>
        public void Play() { }
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
