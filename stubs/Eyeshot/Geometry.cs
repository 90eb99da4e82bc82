// Plain stand-in of the Eyeshot CAD library (devDept), written from its callers in CallaTia.
// This file: the licence check, the work-unit base and the geometry types.
using System;

namespace devDept
{
    /// <summary>
    /// No Eyeshot licence ships with this program: every key is refused, so the licence check
    /// stays in force.
    /// </summary>
    public static class LicenseManager
    {
        public static void Unlock(string key)
        {
            throw new InvalidOperationException("Eyeshot licence refused: no licence ships with this program.");
        }
    }

    /// <summary>
    /// Base of the read/write jobs and of the machinings: DoWork runs the job at once.
    /// </summary>
    public abstract class WorkUnit
    {
        public abstract void DoWork();
    }

    public class WorkCompletedEventArgs : EventArgs
    {
        public WorkCompletedEventArgs(WorkUnit workUnit)
        {
            WorkUnit = workUnit;
        }

        public WorkUnit WorkUnit { get; }
    }
}

namespace devDept.Geometry
{
    public enum linearUnitsType
    {
        Millimeters
    }

    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Point3D : Point2D
    {
        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        public double Z { get; set; }
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
    }

    public class Plane
    {
        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            // The normal is xAxis x yAxis.
            AxisZ = new Vector3D(xAxis.Y * yAxis.Z - xAxis.Z * yAxis.Y,
                                 xAxis.Z * yAxis.X - xAxis.X * yAxis.Z,
                                 xAxis.X * yAxis.Y - xAxis.Y * yAxis.X);
        }

        public Vector3D AxisZ { get; }

        public static Plane XY => new Plane(new Point3D(0, 0, 0), Vector3D.AxisX, Vector3D.AxisY);
    }

    public class Quaternion
    {
        // The stand-in draws nothing, so a camera rotation is not kept.
        public Quaternion(double x, double y, double z, double w)
        {
        }
    }

    public static class Utility
    {
        public static double DegToRad(double angle)
        {
            return angle * Math.PI / 180.0;
        }
    }
}
