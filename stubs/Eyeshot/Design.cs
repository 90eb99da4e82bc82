// Plain stand-in of the Eyeshot CAD library (devDept), written from its callers in CallaTia.
// This file: the view settings and the two WPF controls, Design and Manufacture. They hold the
// scene and run the work but draw nothing of note.
//
// The .eye file read by Design.OpenFile is this stand-in's own plain text form, not the CAD
// library's: it carries meshes and their EntityData, one item per line (numbers in invariant
// culture; blank lines and lines starting with '#' are skipped):
//   mesh <EntityData>     starts a mesh; the rest of the line (may be empty) is its EntityData
//   v <x> <y> <z>         a vertex of the current mesh
//   t <a> <b> <c>         a triangle of the current mesh: 0-based indexes of its v lines
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Markup;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Milling;
using devDept.Geometry;

[assembly: XmlnsDefinition("http://schemas.devdept.com/winfx/2008/xaml/control", "devDept.Eyeshot.Control")]

namespace devDept.Eyeshot
{
    public enum viewType
    {
        Top,
        Front,
        Back,
        Left,
        Dimetric
    }

    public enum actionType
    {
        SelectVisibleByPick
    }

    public enum silhouettesDrawingType
    {
        LastFrame
    }

    public class DisplayModeSettingsRendered
    {
        public bool ShowEdges { get; set; }
        public silhouettesDrawingType SilhouettesDrawingMode { get; set; }
    }

    public class OriginSymbol
    {
        public bool Visible { get; set; }
    }

    public class ViewportGrid
    {
        public bool AutoSize { get; set; }
        public bool AutoStep { get; set; }
    }

    public class Camera
    {
        public Quaternion Rotation { get; set; }
    }

    public class Viewport
    {
        public OriginSymbol OriginSymbol { get; } = new OriginSymbol();
        public ViewportGrid Grid { get; } = new ViewportGrid();
        public Camera Camera { get; } = new Camera();

        /// <summary>
        /// Nothing is drawn, so there is no view to turn.
        /// </summary>
        public void SetView(viewType view)
        {
        }
    }
}

namespace devDept.Eyeshot.Control
{
    public class Design : System.Windows.Controls.Control
    {
        public EntityList Entities { get; } = new EntityList();
        public DisplayModeSettingsRendered Rendered { get; } = new DisplayModeSettingsRendered();
        public Viewport ActiveViewport { get; } = new Viewport();
        public actionType ActionMode { get; set; }

        public void CreateControl()
        {
        }

        public void SetView(viewType view)
        {
            ActiveViewport.SetView(view);
        }

        public void ZoomFit()
        {
        }

        public void Invalidate()
        {
            InvalidateVisual();
        }

        public void DoWork(WorkUnit workUnit)
        {
            workUnit.DoWork();
        }

        /// <summary>
        /// Replaces the entities by the meshes of a .eye file (form at the top of this file).
        /// </summary>
        public void OpenFile(string fileName)
        {
            Entities.Clear();
            List<Point3D> vertices = null;
            List<IndexTriangle> triangles = null;
            object entityData = null;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "mesh")
                {
                    AddMesh(vertices, triangles, entityData);
                    vertices = new List<Point3D>();
                    triangles = new List<IndexTriangle>();
                    string data = line.Substring(4).Trim();
                    entityData = data.Length == 0 ? null : data;
                }
                else if (parts[0] == "v")
                {
                    vertices.Add(new Point3D(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture)));
                }
                else if (parts[0] == "t")
                {
                    triangles.Add(new IndexTriangle(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3])));
                }
            }
            AddMesh(vertices, triangles, entityData);
        }

        private void AddMesh(List<Point3D> vertices, List<IndexTriangle> triangles, object entityData)
        {
            if (vertices != null)
                Entities.Add(new Mesh(vertices.ToArray(), triangles.ToArray()) { EntityData = entityData });
        }
    }

    /// <summary>
    /// A Design that runs machinings. StartWork runs the work unit once the dispatcher is free,
    /// then raises WorkCompleted (or WorkFailed if it throws). A simulation shows nothing and
    /// ends at once.
    /// </summary>
    public class Manufacture : Design
    {
        private WorkUnit pendingWork;

        public EndMill SimulationTool { get; set; }
        public IList<Entity> SimulationGeometry { get; set; }
        public Entity BottomPlane { get; set; }
        public Entity TopPlane { get; set; }
        public Entity RetractPlane { get; set; }
        public Entity ClearancePlane { get; set; }
        public Toolpath SimulationToolpath { get; set; }
        public SimulationStock SimulationStock { get; set; }

        public bool IsBusy => pendingWork != null;

        public event EventHandler<WorkCompletedEventArgs> WorkCompleted;
        public event EventHandler WorkCancelled;
        public event EventHandler WorkFailed;
        public event EventHandler SimulationEnded;

        public void StartWork(WorkUnit workUnit)
        {
            pendingWork = workUnit;
            Dispatcher.BeginInvoke(new Action(() => RunWork(workUnit)));
        }

        private void RunWork(WorkUnit workUnit)
        {
            // A cancelled or replaced work unit does not run.
            if (pendingWork != workUnit)
                return;
            try
            {
                workUnit.DoWork();
            }
            catch (Exception)
            {
                pendingWork = null;
                WorkFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
            pendingWork = null;
            WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(workUnit));
        }

        public void CancelWork()
        {
            pendingWork = null;
            WorkCancelled?.Invoke(this, EventArgs.Empty);
        }

        public void SimulationStart()
        {
            SimulationEnded?.Invoke(this, EventArgs.Empty);
        }

        public void SimulateToEnd()
        {
            SimulationEnded?.Invoke(this, EventArgs.Empty);
        }

        public void PauseSimulation()
        {
        }

        public void ResetSimulation()
        {
        }

        /// <summary>
        /// Empties the scene and the simulation.
        /// </summary>
        public void Clear()
        {
            Entities.Clear();
            SimulationTool = null;
            SimulationGeometry = null;
            BottomPlane = null;
            TopPlane = null;
            RetractPlane = null;
            ClearancePlane = null;
            SimulationToolpath = null;
            SimulationStock = null;
        }
    }
}
