// Plain stand-in of the Eyeshot CAD library (devDept), written from its callers in CallaTia.
// This file: STL read (ASCII and binary) and write (binary), OBJ write with its .mtl.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    public abstract class ReadFileAsync : WorkUnit
    {
        protected ReadFileAsync(string fileName)
        {
            FileName = fileName;
        }

        internal string FileName { get; }
        internal List<Entity> Entities { get; } = new List<Entity>();

        /// <summary>
        /// Adds what DoWork read at the end of the design's entity list.
        /// </summary>
        public void AddTo(Design design)
        {
            design.Entities.AddRange(Entities);
        }
    }

    /// <summary>
    /// Reads an STL file into one Mesh (three vertices per triangle). A file whose length is
    /// 84 + 50 x (triangle count at byte 80) is binary, any other is ASCII.
    /// </summary>
    public class ReadSTL : ReadFileAsync
    {
        public ReadSTL(string fileName) : base(fileName)
        {
        }

        public override void DoWork()
        {
            byte[] bytes = File.ReadAllBytes(FileName);
            List<Point3D> vertices = new List<Point3D>();
            if (bytes.Length >= 84 && bytes.Length == 84 + 50L * BitConverter.ToUInt32(bytes, 80))
            {
                int count = (int)BitConverter.ToUInt32(bytes, 80);
                for (int i = 0; i < count; i++)
                {
                    // 12 bytes of normal, then three vertices of three floats.
                    int offset = 84 + i * 50 + 12;
                    for (int k = 0; k < 3; k++)
                    {
                        vertices.Add(new Point3D(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8)));
                        offset += 12;
                    }
                }
            }
            else
            {
                foreach (string line in Encoding.ASCII.GetString(bytes).Split('\n'))
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 4 && parts[0] == "vertex")
                    {
                        vertices.Add(new Point3D(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture)));
                    }
                }
            }
            IndexTriangle[] triangles = new IndexTriangle[vertices.Count / 3];
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = new IndexTriangle(3 * i, 3 * i + 1, 3 * i + 2);
            }
            Entities.Add(new Mesh(vertices.ToArray(), triangles));
        }
    }

    public class WriteParams
    {
        // Callers pass false for both of the library's options; the stand-in takes neither.
        public WriteParams(Design design, bool option1 = false, bool option2 = false)
        {
            Design = design;
        }

        internal Design Design { get; }
    }

    public class WriteParamsWithMaterials : WriteParams
    {
        public WriteParamsWithMaterials(Design design, bool option1 = false, bool option2 = false) : base(design, option1, option2)
        {
        }
    }

    /// <summary>
    /// Writes every mesh of the design into one binary STL file.
    /// </summary>
    public class WriteSTL : WorkUnit
    {
        private readonly WriteParams writeParams;
        private readonly string fileName;

        // Callers pass false for the library's option; the stand-in always writes binary STL.
        public WriteSTL(WriteParams writeParams, string fileName, bool option = false)
        {
            this.writeParams = writeParams;
            this.fileName = fileName;
        }

        public override void DoWork()
        {
            List<Mesh> meshes = writeParams.Design.Entities.OfType<Mesh>().ToList();
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write(new byte[80]);
                writer.Write((uint)meshes.Sum(m => m.Triangles.Length));
                foreach (Mesh mesh in meshes)
                {
                    foreach (IndexTriangle t in mesh.Triangles)
                    {
                        Point3D a = mesh.Vertices[t.V1], b = mesh.Vertices[t.V2], c = mesh.Vertices[t.V3];
                        double nx = (b.Y - a.Y) * (c.Z - a.Z) - (b.Z - a.Z) * (c.Y - a.Y);
                        double ny = (b.Z - a.Z) * (c.X - a.X) - (b.X - a.X) * (c.Z - a.Z);
                        double nz = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
                        double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                        if (len > 0)
                        {
                            nx /= len;
                            ny /= len;
                            nz /= len;
                        }
                        foreach (double value in new[] { nx, ny, nz, a.X, a.Y, a.Z, b.X, b.Y, b.Z, c.X, c.Y, c.Z })
                        {
                            writer.Write((float)value);
                        }
                        writer.Write((ushort)0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes every mesh of the design into an OBJ file, one object per mesh, and its colour into
    /// a .mtl file of the same name beside it.
    /// </summary>
    public class WriteOBJ : WorkUnit
    {
        private readonly WriteParamsWithMaterials writeParams;
        private readonly string fileName;

        public WriteOBJ(WriteParamsWithMaterials writeParams, string fileName)
        {
            this.writeParams = writeParams;
            this.fileName = fileName;
        }

        public override void DoWork()
        {
            string mtlFile = Path.ChangeExtension(fileName, ".mtl");
            StringBuilder obj = new StringBuilder();
            StringBuilder mtl = new StringBuilder();
            obj.Append("mtllib ").Append(Path.GetFileName(mtlFile)).Append("\n");
            int index = 0, first = 1;
            foreach (Mesh mesh in writeParams.Design.Entities.OfType<Mesh>())
            {
                index++;
                mtl.Append(string.Format(CultureInfo.InvariantCulture, "newmtl material{0}\nKd {1:0.###} {2:0.###} {3:0.###}\n\n", index, mesh.Color.R / 255.0, mesh.Color.G / 255.0, mesh.Color.B / 255.0));
                obj.Append("o mesh").Append(index).Append("\nusemtl material").Append(index).Append("\n");
                foreach (Point3D v in mesh.Vertices)
                {
                    obj.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", v.X, v.Y, v.Z));
                }
                foreach (IndexTriangle t in mesh.Triangles)
                {
                    obj.Append("f ").Append(first + t.V1).Append(' ').Append(first + t.V2).Append(' ').Append(first + t.V3).Append("\n");
                }
                first += mesh.Vertices.Length;
            }
            File.WriteAllText(fileName, obj.ToString());
            File.WriteAllText(mtlFile, mtl.ToString());
        }
    }
}
