/*
 * Drives an Eyeshot Manufacture control through a queue of machining operations held by the
 * current MySetup, either computing their toolpaths or simulating them on a stock. Public entry
 * points set the queue range with InitQueue and pass a step to ResetAllOperations, which first
 * cancels any running work and then runs the step. Each step takes the next operation, loads it
 * into the scene, attaches the event handlers and starts the asynchronous work. The completion or
 * simulation-ended handler detaches them and calls the step again, so the chain continues until
 * the queue is empty. The pending continuation and the handler subscriptions are the state these
 * calls share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eyeshot = devDept.Eyeshot.Entities;
using Eyeshot_Milling = devDept.Eyeshot.Milling;
using Eyeshot_Control = devDept.Eyeshot.Control;

namespace CallaTia.Helpers
{

    public class FlowControl
    {
        private readonly Eyeshot_Control.Manufacture manufacture1;
        public MySetup Setup { get; private set; }
        public List<MySetup> SetupList { get; set; } = new List<MySetup>();
        /// <summary>
        /// Continuation stored while busy work is being cancelled; the cancel or failure handler
        /// runs it once and then clears it.
        /// </summary>
        private Action _onWorkCancelled;
        public VisibilityControl Visibility;
        /// <summary>
        /// Resolution passed to GetSimulationStock; it is 100000 unless the constructor is given
        /// another value.
        /// </summary>
        public int StockResolution;

        public event EventHandler VisibilityChanged;
        public event EventHandler ProgressUpdate;
        public event EventHandler OperationChanged;
        public event EventHandler WorkCompleted;

        /// <summary>
        /// The null check makes raising an event with no subscribers do nothing.
        /// </summary>
        void Invoke(EventHandler eventHandler)
        {
            if (eventHandler != null) eventHandler(this, new EventArgs());
        }

        public FlowControl(Eyeshot_Control.Manufacture manufacture, int stockResolution = 100000)
        {
            manufacture1 = manufacture;
            Visibility = new VisibilityControl(manufacture);
            StockResolution = stockResolution;
        }

        /// <summary>
        /// Clears the scene before rebuilding the simulation stock; a setup with a null stock, as
        /// ClearSetups creates, ends with no stock entity.
        /// </summary>
        public void LoadSetup(MySetup newSetup)
        {
            Setup = newSetup;
            manufacture1.Clear();
            ResetSimulationStock();
        }

        public void RunAllOperations()
        {
            manufacture1.Clear();
            ResetSimulationStock();
            // Start index 0 with the default end queues every operation in the list.
            Setup.InitQueue(0);
            ResetAllOperations(RunOperation);
        }

        public void RunFrom(Operation start)
        {
            // Using the same operation as start and end queues only that one; with operations at
            // indexes 0 to 2 and start at 1, the cursor and the last index are both 1.
            Setup.InitQueue(start, start);
            ResetAllOperations(RunOperation);
        }

        void DisplaySimulationElements()
        {
            // Without a simulation stock the visibility flags stay as they are.
            if (manufacture1.SimulationStock == null) return;
            Visibility.Stock.Value = true;
            Visibility.Tool.Value = true;
            Visibility.AllPlanes.Value = false;
            Visibility.Geometry.Value = false;
            Visibility.ToolPath.Value = false;
            Invoke(VisibilityChanged);
        }

        public void SimulateAllOperations()
        {
            Setup.InitQueue();
            ResetSimulationStock();
            DisplaySimulationElements();
            ResetAllOperations(SimulateOperation);
        }

        public void SimulateFrom(Operation start)
        {
            Setup.InitQueue(start, start);
            // An existing stock is kept rather than rebuilt, so the simulation continues from its
            // current state.
            if (manufacture1.SimulationStock == null)
                ResetSimulationStock();
            DisplaySimulationElements();
            ResetAllOperations(SimulateOperation);
        }

        public void SimulateToEnd(Operation operation)
        {
            Setup.InitQueue(operation, operation);
            ResetAllOperations(SimulateToEndOp);
        }

        void SimulateToEndOp()
        {
            SimulateOperation(true);
        }

        void RunOperation()
        {
            // Ready is checked before Next, so OperationChanged fires only when an operation is
            // about to be taken.
            if (Setup.Ready()) Invoke(OperationChanged);
            if (Setup.Next(out Operation currentOp))
            {
                Visibility.Points.Value = false;
                // keepToolPath true keeps the toolpaths already in the scene while the new
                // operation's geometry replaces the other entities.
                LoadOperation(currentOp, true);
                manufacture1.Invalidate();
                // The handlers are attached before StartWork so that the completion, cancellation
                // or failure of this work reaches this class.
                Subscribe();
                manufacture1.StartWork(currentOp.Machining);
            }
            else
                Invoke(WorkCompleted);
            Invoke(ProgressUpdate);
        }

        void SimulateOperation()
        {
            SimulateOperation(false);
        }


        void SimulateOperation(bool simulateToEnd)
        {
            if (Setup.Ready()) Invoke(OperationChanged);
            // Unlike RunOperation, an empty queue here raises no WorkCompleted, only
            // ProgressUpdate.
            if (Setup.Next(out Operation currentOp))
            {
                LoadOperation(currentOp, false);
                Subscribe();
                if (simulateToEnd)
                    manufacture1.SimulateToEnd();
                else
                    manufacture1.SimulationStart();
            }
            Invoke(ProgressUpdate);
        }

        void LoadOperation(Operation operation, bool keepToolPath)
        {
            if (operation.Geometry == null)
                return;

            // Removes every entity except the simulation stock and, when keepToolPath is true, the
            // existing toolpaths.
            manufacture1.Entities.RemoveAll(en => !(en is Eyeshot_Milling.SimulationStock) &&
                                                  !(en is Eyeshot.Toolpath && keepToolPath));
            manufacture1.SimulationTool = operation.Tool;

            // The planes come from the Machining, so they are set only when one exists.
            if (operation.Machining != null)
            {
                manufacture1.SimulationGeometry = operation.Geometry;
                manufacture1.BottomPlane = operation.BottomPlane;
                manufacture1.TopPlane = operation.TopPlane;
                manufacture1.RetractPlane = operation.RetractPlane;
                manufacture1.ClearancePlane = operation.ClearancePlane;
            }

            if (operation.Toolpath != null)
                manufacture1.SimulationToolpath = operation.Toolpath;

            Visibility.Refresh();
        }

        public void LoadOperation(Operation operation)
        {
            // Waits for any running work to be cancelled before loading, and loads without keeping
            // toolpaths.
            ResetAllOperations(() => { LoadOperation(operation, false); });
        }

        void ResetAllOperations(Action onReady)
        {
            manufacture1.PauseSimulation();
            manufacture1.ResetSimulation();
            // When busy, the step runs later from Manufacture1_WorkCancelledOrFailed, which is
            // attached only by Subscribe; otherwise it runs at once.
            if (manufacture1.IsBusy)
            {
                _onWorkCancelled = onReady;
                manufacture1.CancelWork();
            }
            else
                onReady();
        }

        private void Manufacture1_WorkCancelledOrFailed(object sender, EventArgs e)
        {
            Unsubscribe();
            _onWorkCancelled?.Invoke();
            _onWorkCancelled = null;
        }

        private void Manufacture1_WorkCompleted(object sender, devDept.WorkCompletedEventArgs e)
        {
            // Work units other than Machining are ignored, and the handlers stay attached.
            if (e.WorkUnit is Eyeshot_Milling.Machining op)
            {
                Unsubscribe();
                // Older toolpaths are removed so the scene holds only this result, drawn in blue
                // and also used as the simulation toolpath.
                manufacture1.Entities.RemoveAll(en => en is Eyeshot.Toolpath);
                manufacture1.Entities.Add(op.Result, System.Drawing.Color.Blue);
                manufacture1.SimulationToolpath = op.Result;
                Visibility.Refresh();
                // Calling RunOperation from the handler moves on to the next queued operation.
                RunOperation();
            }
        }

        void Manufacture1_SimulationEnded(object sender, EventArgs e)
        {
            Unsubscribe();
            // Continues with the next queued simulation; after SimulateToEnd the queue held a
            // single operation, so this call finds it empty.
            SimulateOperation();
        }

        /// <summary>
        /// Must be balanced by Unsubscribe: a second call without one attaches each handler twice,
        /// and each event then runs it twice.
        /// </summary>
        void Subscribe()
        {
            manufacture1.WorkCompleted += Manufacture1_WorkCompleted;
            manufacture1.WorkCancelled += Manufacture1_WorkCancelledOrFailed;
            manufacture1.WorkFailed += Manufacture1_WorkCancelledOrFailed;
            manufacture1.SimulationEnded += Manufacture1_SimulationEnded;
        }

        void Unsubscribe()
        {
            manufacture1.WorkCompleted -= Manufacture1_WorkCompleted;
            manufacture1.WorkCancelled -= Manufacture1_WorkCancelledOrFailed;
            manufacture1.WorkFailed -= Manufacture1_WorkCancelledOrFailed;
            manufacture1.SimulationEnded -= Manufacture1_SimulationEnded;
        }

        /// <summary>
        /// Used to delete current Simulation Stock and create a new one from the stock geometry.
        /// This is useful when changes are made in the simulation stock parameters.
        /// </summary>
        public void ResetSimulationStock()
        {
            // With no stock, any existing simulation stock entity stays in the scene.
            if (Setup.Stock == null)
                return;
            manufacture1.Entities.RemoveAll(en => en is Eyeshot_Milling.SimulationStock);
            manufacture1.SimulationStock = Setup.Stock.GetSimulationStock(StockResolution, null);
            Visibility.Refresh();
        }

        public bool AllSimulationsReady()
        {
            // An empty operation list counts as ready, since All returns true for it.
            return Setup.OperationList.All(op => op.Toolpath != null);
        }

        public bool IsSimulationReady(Operation op)
        {
            return op.Toolpath != null;
        }

        public int OperationProgress()
        {
            // Integer percentage of the cursor over the list size: cursor 1 of 4 gives 25 and 2 of
            // 3 gives 66; an empty list reports 100.
            return Setup.OperationList.Count > 0 ? (int)(100.0 * Setup.CurrentOperationIndex / Setup.OperationList.Count) : 100;
        }

        /// <summary>
        /// Removes all setup and operation from the Setup List
        /// </summary>
        /// <param name="defaultSetupName">The name of the setup.</param>
        public void ClearSetups(string defaultSetupName = "Default setup")
        {
            // Leaves exactly one default setup, in millimetres on the XY plane and without stock,
            // and loads it, which clears the scene.
            SetupList.Clear();
            SetupList.Add(new MySetup(defaultSetupName, devDept.Geometry.linearUnitsType.Millimeters, devDept.Geometry.Plane.XY, null));
            LoadSetup(SetupList[0]);
        }

        private int CountItems(IList<Eyeshot.Entity> entList)
        {
            int count = 0;

            if (entList.Count > 0)
            {
                // The first entity decides the counting mode: faces are counted as Mesh triangles
                // and anything else as vertices minus one per entity, so a five-vertex curve adds
                // 4.
                if (entList.First() is Eyeshot.IFace)
                {
                    foreach (var entity in entList)
                        count = count + ((Eyeshot.Mesh)entity).Triangles.Length;
                }
                else
                {
                    foreach (var curve in entList)
                        count = count + curve.Vertices.Length - 1;
                }
            }
            return count;
        }

        private string OpTime(Operation op)
        {
            // ExecutionTime is divided by 1000 with integer division, so 2500 gives "Time: 2 sec";
            // 0 or less shows pending.
            return "Time: " + (op.ExecutionTime > 0 ? (op.ExecutionTime / 1000) + " sec" : "pending");
        }
    }
}
