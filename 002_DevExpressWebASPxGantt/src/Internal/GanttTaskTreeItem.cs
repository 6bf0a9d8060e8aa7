/*
 * Wraps a GanttTask in a tree node that links to its parent and children and can roll child values
 * up into its own task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttTaskTreeItem {
		public GanttTaskTreeItem(GanttTask task, GanttTaskTreeItem parent = null) {
			Task = task;
			Key = task != null ? task.ID : null;
			Parent = parent;
			Children = new List<GanttTaskTreeItem>();
		}
		public object Key { get; private set; }
		public GanttTask Task { get; private set; }
		public GanttTaskTreeItem Parent { get; set; }
		public List<GanttTaskTreeItem> Children { get; private set; }
		/// <summary>
		/// Start becomes the earliest child start, end the latest child end, and progress the
		/// duration-weighted average. For example, durations 2 and 6 at progress 50 and 10 give
		/// 160/8 = 20. Ancestors are then recomputed up to the first node without a task. At least
		/// one child is required.
		/// </summary>
		public void UpdateByChildren() {
			Task.Start = Children.Min(s => s.Task.Start);
			Task.End = Children.Max(s => s.Task.End);
			double durationsSum = Children.Sum(s => s.Task.Duration);
			Task.Progress = durationsSum > 0
				? Convert.ToInt32(Children.Sum(s => s.Task.Duration * s.Task.Progress) / durationsSum)
				: 0;
			GanttTaskTreeItem parent = Parent;
			while(parent != null && parent.Task != null) {
				parent.UpdateByChildren();
				parent = parent.Parent;
			}
		}
	}
}
