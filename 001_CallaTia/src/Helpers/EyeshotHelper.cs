using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace CallaTia.Helpers
{
    public static class EyeshotHelper
    {
        /// <summary>
        /// Turns a mono-block insole over in place: 180° about the Y axis through the centre of its
        /// box (the counterpart of MeshLabHelper.Rotate180). Callers then set its height again.
        /// </summary>
        public static void RotateEntityYAxis(Entity entity)
        {
            Point3D center = new Point3D((entity.BoxMin.X + entity.BoxMax.X) / 2, (entity.BoxMin.Y + entity.BoxMax.Y) / 2, (entity.BoxMin.Z + entity.BoxMax.Z) / 2);
            entity.Rotate(Math.PI, Vector3D.AxisY, center);
        }
    }
}
