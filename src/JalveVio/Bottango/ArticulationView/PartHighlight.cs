using System.Linq;
using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// The outline of a part's view: drawn around the meshes of its renderers, taken again when a
    /// mesh is rebuilt.
    /// </summary>
    public class PartHighlight
    {
        private MeshRenderer[] renderers = new MeshRenderer[0];
        public Mesh[] outlinedMeshes { get; private set; } = new Mesh[0];

        public void SetRenderers(MeshRenderer[] renderers)
        {
            this.renderers = renderers;
            Refresh();
        }

        public void Refresh()
        {
            outlinedMeshes = renderers.Select(r => r.GetComponent<MeshFilter>().sharedMesh).ToArray();
        }
    }
}
