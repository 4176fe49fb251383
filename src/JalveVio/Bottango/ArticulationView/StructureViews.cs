/*
 * Two StructureView subclasses provide scene views for structure parts. The empty point has no
 * colliders, no size fields and no user-facing color. The sphere's mesh and collider follow the
 * part's size, hemisphere fraction and pivot. The sphere view builds its primitive and both
 * colliders in Configure. After that, each size or hemisphere change writes into the primitive and
 * calls UpdateMesh, which regenerates the geometry, moves the model to the pivot and enables one
 * collider before calling the base class.
 */
using PrimitivesPro.GameObjects;
using PrimitivesPro.Primitives;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.ArticulationView
{
    public class StrctureEmptyPointView : StructureView
    {
        public override void Configure(PartSpawnArguments arguments)
        {
            // The empty list is assigned before base.Configure runs, and nothing is ever added to
            // it, so this view has no colliders.
            partColliders = new List<Collider>();
            base.Configure(arguments);
        }

        public override float GetZoomScale()
        {
            // A constant scale that does not depend on the part's Size, consistent with there
            // being no size fields.
            return 1f;
        }

        public override int GetNumberOfSizeFields()
        {
            return 0;
        }

        public override bool HasUserFacingColor()
        {
            return false;
        }
    }

    public class StructureSphereView : StructureView
    {
        Sphere sphere;
        SphereCollider sphereCollider;
        BoxCollider boxCollider;

        public override void Configure(PartSpawnArguments arguments)
        {
            base.Configure(arguments);

            // The value passed to Sphere.Create is replaced by UpdateViewSize below, which sets
            // the radius to Size.x / 2.
            Vector3 size = (part as Structure).Size;

            sphere = Sphere.Create(size.x, 80, 0f, 0f, 0f, default(NormalsType), PivotPosition.Center);


            sphere.transform.SetParent(modelParent.transform, false);
            meshRenderers.Add(sphere.GetComponent<MeshRenderer>());
            meshRenderers[0].material = mat;

            meshFilter = meshRenderers[0].GetComponent<MeshFilter>();

            // Both colliders are added here. UpdateMesh enables the sphere collider for hemisphere
            // values up to 0.25 and the box collider above that.
            sphereCollider = gameObject.AddComponent<SphereCollider>();
            // New parts start with radius 1 and existing parts with Size.x. UpdateMesh overwrites
            // either value with sphere.radius whenever the sphere collider is active.
            if (arguments.isNew)
            {
                sphereCollider.radius = 1;
            }
            else
            {
                sphereCollider.radius = (part as Structure).Size.x;
            }
            boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.enabled = false;

            // Each of these calls regenerates the mesh, and UpdateMesh runs once more after the
            // highlight renderers are set.
            UpdateViewSize();
            UpdateViewHemishpere();

            highlight.SetRenderers(meshRenderers.ToArray());

            UpdateMesh();
        }

        public override void UpdateMesh()
        {
            meshFilter.sharedMesh = null;

            sphere.GenerateGeometry();


            Vector3 pivot = (part as Structure).GetPivotVector();


            //respect pivot
            modelParent.transform.localPosition = pivot;

            // Above 0.25 a box is used, and its height shrinks as hemisphere grows. For example,
            // radius 0.5 with hemisphere 0.5 gives a box of 1 × 0.5 × 1.
            if(sphere.hemisphere > 0.25f)
            {
                boxCollider.enabled = true;

                boxCollider.center = pivot;
                boxCollider.size = new Vector3(sphere.radius * 2f, sphere.radius * (1f-sphere.hemisphere) * 2f, sphere.radius * 2f);

                sphereCollider.enabled = false;
                // The list is replaced rather than edited, so it holds only the collider that is
                // currently enabled.
                partColliders = new List<Collider> { boxCollider };
            }
            else
            {
                boxCollider.enabled = false;

                sphereCollider.enabled = true;
                sphereCollider.radius = sphere.radius;
                sphereCollider.center = pivot;

                partColliders = new List<Collider> { sphereCollider };
            }


            highlight.Refresh();

            base.UpdateMesh();
        }

        public void UpdateViewHemishpere()
        {
            // Reads the part as StructureSphere to copy its hemisphere fraction into the
            // primitive, then rebuilds.
            sphere.hemisphere = (part as StructureSphere).Hemisphere;
            UpdateMesh();
        }

        public override void UpdateViewSize()
        {
            base.UpdateViewSize();
            // Only Size.x is used, halved into a radius, which matches the single size field
            // reported below.
            sphere.radius = (part as Structure).Size.x / 2f;
            UpdateMesh();
        }

        public override int GetNumberOfSizeFields()
        {
            return 1;
        }
    }
}
