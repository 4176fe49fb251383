/*
 * Checks that structure parts build a mesh and a collider that match their size, pivot and
 * hemisphere settings. MeshBounds reads the mesh's vertex extremes and adds the model parent's
 * local offset, so the bounds are compared where the view actually places the mesh. Each test adds
 * a part through the PartDepot and then reads its view.
 */
using System;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StructureViewTests : IDisposable
{
    private readonly RunningStudio studio = new RunningStudio();

    public void Dispose()
    {
        studio.Dispose();
    }

    /// <summary>
    /// The lowest and highest corners of the view's mesh where the view places it.
    /// </summary>
    private static (Vector3 min, Vector3 max) MeshBounds(PartView view)
    {
        // The min and max are taken per axis, so the two corners may come from different vertices.
        Vector3[] vertices = view.GetComponentInChildren<MeshFilter>().sharedMesh.vertices;
        Vector3 offset = view.modelParent.transform.localPosition;
        Vector3 min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z)) + offset;
        Vector3 max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z)) + offset;
        return (min, max);
    }

    [Fact]
    public void SphereViewBuildsItsMeshAndColliderFromSizeHemisphereAndPivot()
    {
        var sphere = new StructureSphere("Head", 2f);
        PartDepot.Instance.AddPart(sphere, true);
        PartView view = sphere.partView;
        var sphereCollider = (SphereCollider)view.partColliders.Single();
        // A size of 2 is a diameter, so the radius is 1 and the mesh spans -1..1.
        Assert.Equal(1f, sphereCollider.radius);
        Assert.True(MeshBounds(view) == (new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f)));

        // Setting Size updates the existing collider in place, giving radius 4/2 = 2.
        sphere.Size = new Vector3(4f, 4f, 4f);
        Assert.Equal(2f, sphereCollider.radius);
        // Standing on its bottom pivot, the mesh and its collider both span 0..4 up (the mesh was
        // offset by half the pivot, to -1..3).
        sphere.SetPivot(Pivot.Bottom);
        Assert.True(sphereCollider.center == new Vector3(0f, 2f, 0f));
        Assert.True(MeshBounds(view) == (new Vector3(-2f, 0f, -2f), new Vector3(2f, 4f, 2f)));

        sphere.Hemisphere = 0.5f;
        // Single() shows that only the box is now listed as a part collider, while the sphere
        // collider stays attached but disabled.
        var box = (BoxCollider)view.partColliders.Single();
        Assert.True(box.enabled && !sphereCollider.enabled);
        // Half a sphere 4 high gives a box of height 2 centred at y 2, spanning 1..3, which
        // matches the mesh bounds below.
        Assert.Equal(new Vector3(4f, 2f, 4f), box.size);
        Assert.True(box.center == new Vector3(0f, 2f, 0f));
        Assert.True(MeshBounds(view) == (new Vector3(-2f, 1f, -2f), new Vector3(2f, 3f, 2f)));
    }

    [Fact]
    public void EmptyPointHasNoCollider()
    {
        var point = new Structure("Origin", Vector3.zero);
        PartDepot.Instance.AddPart(point, false);
        // A bare point has no mesh and no colliders at all.
        Assert.Empty(point.partView.partColliders);
        Assert.Null(point.partView.GetComponentInChildren<MeshFilter>());
    }
}
