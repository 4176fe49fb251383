using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.ArticulationView
{
    /// <summary>
    /// The object that shows a part in the program's view, made when the part comes into the scene:
    /// its model under modelParent, the colliders that select it and the renderers that highlight it.
    /// It hears the program's events while it is in the scene.
    /// </summary>
    public abstract class PartView : MonoBehaviour, IEventResponder
    {
        public GameObject modelParent;
        public Part part { get; private set; }
        /// <summary>
        /// The colliders that pick the part in the view; only enabled ones.
        /// </summary>
        public List<Collider> partColliders { get; protected set; } = new List<Collider>();
        protected readonly List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
        protected readonly PartHighlight highlight = new PartHighlight();
        /// <summary>
        /// Where the parts' model prefabs are kept.
        /// </summary>
        protected PartDepot partSerializationDepot => PartDepot.Instance;

        /// <summary>
        /// Shows the part: a new part is one the user just made, not one loaded.
        /// </summary>
        public virtual void Configure(PartSpawnArguments arguments)
        {
            part = arguments.part;
            part.partView = this;
            EventsManager.Instance.RegisterResponder(this, true);
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        public virtual void SetViewSelected()
        {
        }

        public virtual void SetViewUnselected()
        {
        }

        /// <summary>
        /// Whether the user may change the part's size; views with a size field say so.
        /// </summary>
        protected virtual bool CanChangeSize()
        {
            return false;
        }

        /// <summary>
        /// How far to zoom out to frame the part.
        /// </summary>
        public virtual float GetZoomScale()
        {
            return part.Size.magnitude;
        }

        /// <summary>
        /// How many of the part's size values (x, y, z) the user edits.
        /// </summary>
        public virtual int GetNumberOfSizeFields()
        {
            return 3;
        }

        public virtual bool HasUserFacingColor()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the model and its colliders from the part; views with a model extend it.
        /// </summary>
        public virtual void UpdateMesh()
        {
        }

        /// <summary>
        /// Follows a change of the part's size; views with a size extend it.
        /// </summary>
        public virtual void UpdateViewSize()
        {
        }
    }
}
