/*
 * Wraps one milling step for FlowControl, built either from an Eyeshot Machining or from a cutter
 * with a ready toolpath. Tool and Toolpath prefer the values passed in and otherwise read the
 * Machining; the plane and time properties always read the Machining.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Milling;
using devDept.Eyeshot.Entities;
using System.Windows.Forms;

namespace CallaTia.Helpers
{
	public class Operation
	{
		private EndMill _cutter;
		private Toolpath _toolpath;

		public Operation(string description, Machining machining)
		{
			Machining = machining;
			Description = description;
		}

		public Operation(string description, EndMill cutter, Toolpath tp)
		{
			Description = description;
			_cutter = cutter;
			_toolpath = tp;
		}

		public string Description { get; set; }

		public EndMill Tool => _cutter ?? Machining.Tool;

		public IList<Entity> Geometry
		{
			get
			{
				// Returns an empty array instead of null when there is no Machining.
				if (Machining == null) return new Entity[]{};
				return Machining.Tessellation;
			}
		}

		public Machining Machining { get; set; }

		public TreeNode TreeNode;

		public TreeNode TimeNode;

		public Toolpath Toolpath => _toolpath ?? Machining.Result;

		public Entity ClearancePlane => Machining.ClearancePlane;

		public Entity RetractPlane => Machining.RetractPlane;

		public Entity TopPlane => Machining.TopPlane;

		public Entity BottomPlane => Machining.BottomPlane;

		public long ExecutionTime => Machining.ExecutionTime;

	  }
}
