using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Milling;

namespace CallaTia.Helpers
{
    /// <summary>
    /// What the Manufacture scene shows. FlowControl sets the flags, and Refresh applies them to the
    /// scene's entities, simulation stock and planes.
    /// </summary>
    public class VisibilityControl
    {
        public class Flag
        {
            public bool Value { get; set; }
        }

        private readonly Manufacture manufacture;

        public Flag Stock { get; } = new Flag { Value = true };
        public Flag Tool { get; } = new Flag { Value = true };
        public Flag AllPlanes { get; } = new Flag { Value = false };
        public Flag Geometry { get; } = new Flag { Value = true };
        public Flag ToolPath { get; } = new Flag { Value = true };
        public Flag Points { get; } = new Flag { Value = false };

        public VisibilityControl(Manufacture manufacture)
        {
            this.manufacture = manufacture;
        }

        /// <summary>
        /// Shows or hides the stock, the four planes, the toolpaths and the other entities (the
        /// geometry). Tool and Points are held for the simulation: the scene keeps no entity for the
        /// cutter or the toolpath points.
        /// </summary>
        public void Refresh()
        {
            foreach (Entity en in manufacture.Entities)
            {
                if (en is Toolpath)
                    en.Visible = ToolPath.Value;
                else if (en is SimulationStock)
                    en.Visible = Stock.Value;
                else
                    en.Visible = Geometry.Value;
            }
            if (manufacture.SimulationStock != null)
                manufacture.SimulationStock.Visible = Stock.Value;
            foreach (Entity plane in new[] { manufacture.BottomPlane, manufacture.TopPlane, manufacture.RetractPlane, manufacture.ClearancePlane })
            {
                if (plane != null)
                    plane.Visible = AllPlanes.Value;
            }
            manufacture.Invalidate();
        }
    }
}
