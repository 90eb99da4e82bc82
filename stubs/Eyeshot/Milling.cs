// Plain stand-in of the Eyeshot CAD library (devDept), written from its callers in CallaTia.
// This file: the milling setup, stock, tool and machinings. Parallel3D computes a plain raster,
// not a real cutter-contact toolpath.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Milling
{
    public class Setup
    {
        public Setup(string name, linearUnitsType units, Plane workPlane, Stock stock)
        {
            Stock = stock;
        }

        public Stock Stock { get; set; }
    }

    public class Stock
    {
        private readonly List<Entity> entities;

        // The entities are copied: the caller's list (a Design's entity list) may be cleared later.
        public Stock(IList<Entity> ents, Plane pln, double deviation, double angle)
        {
            entities = new List<Entity>(ents);
        }

        /// <summary>
        /// The material block: the box of the stock's entities (no material-removal simulation).
        /// </summary>
        public SimulationStock GetSimulationStock(int vertexCount, object progress)
        {
            BoxHelper.GetBox(entities, out Point3D min, out Point3D max);
            return new SimulationStock(min, max);
        }
    }

    public class SimulationStock : Entity
    {
        public SimulationStock(Point3D min, Point3D max)
        {
            Vertices = new[]
            {
                new Point3D(min.X, min.Y, min.Z), new Point3D(max.X, min.Y, min.Z),
                new Point3D(max.X, max.Y, min.Z), new Point3D(min.X, max.Y, min.Z),
                new Point3D(min.X, min.Y, max.Z), new Point3D(max.X, min.Y, max.Z),
                new Point3D(max.X, max.Y, max.Z), new Point3D(min.X, max.Y, max.Z)
            };
        }
    }

    public class EndMill
    {
        public EndMill(double diameter, double cornerRadius, double fluteLength, double length, int number)
        {
        }

        public System.Drawing.Color SimulationColor { get; set; }
    }

    public class Geometry3D
    {
        // Copied for the same reason as in Stock.
        public Geometry3D(IList<Entity> ents, double deviation, double angle)
        {
            Entities = new List<Entity>(ents);
        }

        internal List<Entity> Entities { get; }
    }

    public abstract class Machining : WorkUnit
    {
        protected Machining(EndMill tool, Geometry3D geometry)
        {
            Tool = tool;
            Geometry = geometry;
        }

        public EndMill Tool { get; }
        protected Geometry3D Geometry { get; }
        public IList<Entity> Tessellation => Geometry.Entities;
        public Toolpath Result { get; protected set; }
        public Entity ClearancePlane { get; protected set; }
        public Entity RetractPlane { get; protected set; }
        public Entity TopPlane { get; protected set; }
        public Entity BottomPlane { get; protected set; }
        /// <summary>
        /// Milliseconds the last DoWork took.
        /// </summary>
        public long ExecutionTime { get; private set; }

        public override void DoWork()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Compute();
            ExecutionTime = watch.ElapsedMilliseconds;
        }

        protected abstract void Compute();
    }

    public class Parallel3D : Machining
    {
        private readonly double stepOver;

        public Parallel3D(Setup setup, EndMill tool, Geometry3D geometry, double stepOver, double angle, double verticalLead) : base(tool, geometry)
        {
            this.stepOver = stepOver;
        }

        public bool ContactOnly { get; set; }
        /// <summary>
        /// Height above the geometry's top of the moves that join two passes.
        /// </summary>
        public double ClearanceHeight { get; set; }
        /// <summary>
        /// Height above the geometry's top of the retract plane.
        /// </summary>
        public double RetractHeight { get; set; }
        public double Feed { get; set; }

        /// <summary>
        /// Passes along X at the geometry's top Z, one every stepOver in Y across the XY box,
        /// alternately left to right and back, each joined to the next by a move up to
        /// ClearanceHeight, across, and down.
        /// </summary>
        protected override void Compute()
        {
            BoxHelper.GetBox(Geometry.Entities, out Point3D min, out Point3D max);
            double top = max.Z, clearance = top + ClearanceHeight;
            List<Toolpath.Motion> motions = new List<Toolpath.Motion>();
            int passes = (int)((max.Y - min.Y) / stepOver) + 1;
            for (int i = 0; i < passes; i++)
            {
                double y = min.Y + i * stepOver;
                double from = i % 2 == 0 ? min.X : max.X, to = i % 2 == 0 ? max.X : min.X;
                if (i > 0)
                {
                    motions.Add(new Toolpath.Motion(new Point3D(from, y, clearance)));
                }
                motions.Add(new Toolpath.Motion(new Point3D(from, y, top)));
                motions.Add(new Toolpath.Motion(new Point3D(to, y, top)));
                if (i < passes - 1)
                {
                    motions.Add(new Toolpath.Motion(new Point3D(to, y, clearance)));
                }
            }
            Result = new Toolpath(motions);

            BottomPlane = BoxHelper.Rectangle(min, max, min.Z);
            TopPlane = BoxHelper.Rectangle(min, max, top);
            RetractPlane = BoxHelper.Rectangle(min, max, top + RetractHeight);
            ClearancePlane = BoxHelper.Rectangle(min, max, clearance);
        }
    }

    internal static class BoxHelper
    {
        /// <summary>
        /// Box of all the entities that have vertices.
        /// </summary>
        public static void GetBox(IEnumerable<Entity> entities, out Point3D min, out Point3D max)
        {
            List<Entity> boxed = entities.Where(e => e.Vertices.Length > 0).ToList();
            min = new Point3D(boxed.Min(e => e.BoxMin.X), boxed.Min(e => e.BoxMin.Y), boxed.Min(e => e.BoxMin.Z));
            max = new Point3D(boxed.Max(e => e.BoxMax.X), boxed.Max(e => e.BoxMax.Y), boxed.Max(e => e.BoxMax.Z));
        }

        /// <summary>
        /// The XY box as a flat two-triangle mesh at height z.
        /// </summary>
        public static Mesh Rectangle(Point3D min, Point3D max, double z)
        {
            return new Mesh(new[] { new Point3D(min.X, min.Y, z), new Point3D(max.X, min.Y, z), new Point3D(max.X, max.Y, z), new Point3D(min.X, max.Y, z) },
                            new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
        }
    }
}
