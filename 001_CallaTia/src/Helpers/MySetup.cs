/*
 * Extends the Eyeshot milling Setup with an ordered operation list and a cursor queue. InitQueue
 * sets the first and last index to run, Ready tells whether the cursor is still within that range,
 * and Next hands out the operation at the cursor and advances it. FlowControl sets the range
 * before each run.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Milling;
using devDept.Geometry;

namespace CallaTia.Helpers
{
  public class MySetup : Setup
  {
    public List<Operation> OperationList { get; set; }

    public MySetup(string name, linearUnitsType units, Plane workPln, Stock stock) : base(name, units, workPln, stock)
    {
      OperationList = new List<Operation>();
    }

    public int CurrentOperationIndex { get; private set; }

    public Operation CurrentOperation => OperationList[CurrentOperationIndex];

    private int _lastOpIndex;

    public int IndexOf(Operation op)
    {
      return OperationList.IndexOf(op);
    }

    public void InitQueue(int start = 0, int end = -1)
    {
      CurrentOperationIndex = start;
      // An end of -1 means the last operation; with 3 operations that is index 2.
      _lastOpIndex = end == -1 ? OperationList.Count - 1 : end;
    }

    public void InitQueue(Operation start, Operation end = null)
    {
      if (!OperationList.Contains(start))
        throw new ArgumentException("Start operation is not part of the list.");
      if (end == null)
      {
        InitQueue(IndexOf(start));
      }
      else
      {
        if (!OperationList.Contains(end))
          throw new ArgumentException("End operation is not part of the list.");
        InitQueue(IndexOf(start), IndexOf(end));
      }
    }

    public bool Ready()
    {
      return OperationList.Count > 0 && CurrentOperationIndex <= _lastOpIndex;
    }

    public bool Next(out Operation op)
    {
      var ready = Ready();
      // The post-increment returns the current operation and leaves the cursor on the next one.
      op = ready ? OperationList[CurrentOperationIndex++] : null;
      return ready;
    }

    public void Clear()
    {
      OperationList.Clear();
      Stock = null;
    }
  }

}
