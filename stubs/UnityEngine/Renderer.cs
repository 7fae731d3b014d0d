// Stand-in for Unity's renderer components, MeshFilter, ParticleSystem and Projector: nothing is
// drawn or simulated; they keep the values the code sets and report them back.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>Unity gives each renderer its own copy of the shared material on first use.</summary>
        public Material material
        {
            get
            {
                if (instance == null)
                    instance = sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                return instance;
            }
            set { instance = sharedMaterial = value; }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>No cameras cull here: an enabled renderer on an active object counts as seen.</summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A vertex's skinning weights; meshes here are blank, so none are read.</summary>
    public struct BoneWeight { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public override Bounds bounds
        {
            get { return new Bounds(transform.position, sprite != null ? Vector3.Scale(sprite.bounds.size, transform.lossyScale) : Vector3.zero); }
        }
    }

    public class MeshFilter : Component
    {
        Mesh instance;

        public Mesh mesh
        {
            get { return instance ?? (instance = new Mesh()); }
            set { instance = value; }
        }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
        public void Simulate(float t) { }
    }

    public class Projector : Behaviour { }
}
