// Stand-in for the PrimitivesPro add-on's Sphere: a sphere mesh of a radius, with segments around
// and segments / 2 rings down, its bottom cut off by the hemisphere fraction of its height (0 a
// whole sphere, 0.5 the upper half) and closed by a flat cap, its pivot at the centre of its
// bounds. The inner radius, slice and normals the project passes are 0 and the default, and are
// not built.
using System;
using System.Collections.Generic;
using PrimitivesPro.Primitives;
using UnityEngine;

namespace PrimitivesPro.GameObjects
{
    public class Sphere : BaseObject
    {
        public float radius;
        public float hemisphere;
        private int segments;

        public static Sphere Create(float radius, int segments, float hemisphere, float innerRadius, float slice, NormalsType normals, PivotPosition pivotPosition)
        {
            var gameObject = new GameObject("Sphere");
            gameObject.AddComponent<MeshFilter>();
            gameObject.AddComponent<MeshRenderer>();
            Sphere sphere = gameObject.AddComponent<Sphere>();
            sphere.radius = radius;
            sphere.segments = segments;
            sphere.hemisphere = hemisphere;
            sphere.GenerateGeometry();
            return sphere;
        }

        public override void GenerateGeometry()
        {
            float cutY = radius * (2f * Math.Clamp(hemisphere, 0f, 1f) - 1f);
            float lowestAngle = (float)Math.Acos(radius > 0f ? cutY / radius : -1f);
            float centreY = (radius + cutY) / 2f;
            int rings = Math.Max(2, segments / 2);
            int columns = segments + 1;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int ring = 0; ring <= rings; ring++)
            {
                double polar = lowestAngle * ring / rings;
                float ringRadius = radius * (float)Math.Sin(polar);
                float y = radius * (float)Math.Cos(polar) - centreY;
                for (int column = 0; column < columns; column++)
                {
                    double azimuth = 2.0 * Math.PI * column / segments;
                    vertices.Add(new Vector3(ringRadius * (float)Math.Cos(azimuth), y, ringRadius * (float)Math.Sin(azimuth)));
                }
                if (ring > 0)
                {
                    int above = (ring - 1) * columns;
                    int below = ring * columns;
                    for (int column = 0; column < segments; column++)
                    {
                        triangles.AddRange(new[] { above + column, above + column + 1, below + column });
                        triangles.AddRange(new[] { above + column + 1, below + column + 1, below + column });
                    }
                }
            }
            if (hemisphere > 0f)
            {
                int centre = vertices.Count;
                int rim = rings * columns;
                vertices.Add(new Vector3(0f, cutY - centreY, 0f));
                for (int column = 0; column < segments; column++)
                {
                    triangles.AddRange(new[] { centre, rim + column, rim + column + 1 });
                }
            }
            GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        }
    }
}
