// Plain stand-in of the Eyeshot CAD library (devDept), written from its callers in CallaTia.
// This file: the scene entities (plain vertex lists, no rendering) and the entity list.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public enum colorMethodType
    {
        byLayer,
        byEntity
    }

    public class Entity
    {
        public Point3D[] Vertices { get; protected set; } = new Point3D[0];
        public System.Drawing.Color Color { get; set; }
        public colorMethodType ColorMethod { get; set; }
        public object EntityData { get; set; }
        public bool Visible { get; set; } = true;

        // The box is read from the vertices each time, so it always follows Translate and Rotate.
        // An entity without vertices has no box (null).
        public Point3D BoxMin => Vertices.Length == 0 ? null : new Point3D(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Min(v => v.Z));
        public Point3D BoxMax => Vertices.Length == 0 ? null : new Point3D(Vertices.Max(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.Z));
        public Vector3D BoxSize
        {
            get
            {
                Point3D min = BoxMin, max = BoxMax;
                return new Vector3D(max.X - min.X, max.Y - min.Y, max.Z - min.Z);
            }
        }

        public void Translate(double dx, double dy, double dz)
        {
            foreach (Point3D v in Vertices)
            {
                v.X += dx;
                v.Y += dy;
                v.Z += dz;
            }
        }

        /// <summary>
        /// Turns every vertex by angle (radians) about the axis through center (Rodrigues' formula).
        /// </summary>
        public void Rotate(double angle, Vector3D axis, Point3D center)
        {
            double len = Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double kx = axis.X / len, ky = axis.Y / len, kz = axis.Z / len;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            foreach (Point3D v in Vertices)
            {
                double x = v.X - center.X, y = v.Y - center.Y, z = v.Z - center.Z;
                double dot = (kx * x + ky * y + kz * z) * (1 - cos);
                v.X = center.X + x * cos + (ky * z - kz * y) * sin + kx * dot;
                v.Y = center.Y + y * cos + (kz * x - kx * z) * sin + ky * dot;
                v.Z = center.Z + z * cos + (kx * y - ky * x) * sin + kz * dot;
            }
        }
    }

    public interface IFace
    {
    }

    /// <summary>
    /// Three indexes into the mesh's Vertices.
    /// </summary>
    public class IndexTriangle
    {
        public IndexTriangle(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class Mesh : Entity, IFace
    {
        public Mesh(Point3D[] vertices, IndexTriangle[] triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        public IndexTriangle[] Triangles { get; }

        /// <summary>
        /// Sum of the triangle areas; centroid is the area-weighted mean of the triangle centres.
        /// </summary>
        public double GetArea(out Point3D centroid)
        {
            double area = 0, cx = 0, cy = 0, cz = 0;
            foreach (IndexTriangle t in Triangles)
            {
                Point3D a = Vertices[t.V1], b = Vertices[t.V2], c = Vertices[t.V3];
                double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
                double wx = c.X - a.X, wy = c.Y - a.Y, wz = c.Z - a.Z;
                double nx = uy * wz - uz * wy, ny = uz * wx - ux * wz, nz = ux * wy - uy * wx;
                double triangleArea = Math.Sqrt(nx * nx + ny * ny + nz * nz) / 2;
                area += triangleArea;
                cx += triangleArea * (a.X + b.X + c.X) / 3;
                cy += triangleArea * (a.Y + b.Y + c.Y) / 3;
                cz += triangleArea * (a.Z + b.Z + c.Z) / 3;
            }
            centroid = new Point3D(cx / area, cy / area, cz / area);
            return area;
        }
    }

    public class Toolpath : Entity
    {
        public class Motion
        {
            public Motion(Point3D endPoint)
            {
                EndPoint = endPoint;
            }

            public Point3D EndPoint { get; }
        }

        public Toolpath(IList<Motion> motionList)
        {
            MotionList = motionList;
            // The vertices are the end points themselves, so Translate and Rotate move the motions.
            Vertices = motionList.Select(m => m.EndPoint).ToArray();
        }

        public IList<Motion> MotionList { get; }
    }

    /// <summary>
    /// The entities of a Design.
    /// </summary>
    public class EntityList : List<Entity>
    {
        public void Add(Entity entity, System.Drawing.Color color)
        {
            entity.Color = color;
            entity.ColorMethod = colorMethodType.byEntity;
            Add(entity);
        }

        /// <summary>
        /// Nothing to rebuild: boxes are read from the vertices and nothing is drawn.
        /// </summary>
        public void Regen()
        {
        }
    }
}
