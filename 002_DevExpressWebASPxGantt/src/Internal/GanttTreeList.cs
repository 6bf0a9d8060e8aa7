/*
 * Specializes ASPxTreeList as the task list inside an ASPxGantt. It turns off partial callbacks
 * and data caching, uses a Gantt-specific render helper and client class, and notifies the owning
 * Gantt on postbacks and callbacks. Callback responses normally carry a "ganttInfo" table filled
 * by the Gantt. After a data update, GetCallbackResultForGanttDataUpdate expands the given nodes
 * and builds a result without that table.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using System.Collections;
namespace DevExpress.Web.ASPxGantt.Internal {
	[System.ComponentModel.ToolboxItem(false)]
	public class GanttTreeList : ASPxTreeList.ASPxTreeList {
		protected internal List<string> CustomFields { get; } = new List<string>();
		public GanttTreeList()
			: base() {
		}
		protected internal ASPxGantt Owner { get; set; }
		protected override TreeListRenderHelper CreateRenderHelper() { return new GanttTreelistRenderHelper(this); }
		protected internal override bool IsPartialCallbackPossible() {
			return false;
		}
		protected internal override bool IsDataCacheEnabled() {
			return false;
		}
		protected override string GetClientObjectClassName() {
			return "ASPx.GanttTreeList";
		}
		protected override void RaisePostBackEventCore(string arg) {
			// The Gantt handles task selection before the base tree list processes the postback.
			Owner.PerformSelectTasks();
			base.RaisePostBackEventCore(arg);
		}
		protected internal override void AddExtraClientCallbackInfo(IDictionary properties) {
			if(SkipGanttInfoAdding) return;
			Hashtable ganttClientInfoObject = new Hashtable();
			bool isAnyColumnSorted = RenderHelper.AllDataColumns.Any(c => c.IsSorted());
			// When any column is sorted, the Gantt receives the node IDs in display order, read
			// from each node's "ID" field, before it appends its own info.
			if(isAnyColumnSorted) Owner.SetTaskIdOrder(GetOrderedNodeIds());
			Owner.AppendGanttClientInfo(ganttClientInfoObject);
			properties.Add("ganttInfo", ganttClientInfoObject);
		}
		IEnumerable<object> GetOrderedNodeIds() {
			var iterator = CreateNodeIterator(false);
			var result = new List<object>();
			foreach (TreeListNode node in iterator.All)
				result.Add(node["ID"]);
			return result;
		}
		protected internal object GetCallbackResultForGanttDataUpdate(IEnumerable<object> nodesToExpand) {
			foreach(object nodeKey in nodesToExpand) {
				if(nodeKey != null) this.TreeDataHelper.SetNodeExpanded(TreeListNode.PrepareKey(nodeKey), true);
			}
			this.EnsureChildControls();
			// Set before the result is built so that AddExtraClientCallbackInfo leaves ganttInfo
			// out of this response.
			SkipGanttInfoAdding = true;
			TreeListDummyCommand command = new TreeListDummyCommand(this);
			return command.GetCallbackResult();
		}
		protected bool SkipGanttInfoAdding { get; set; }
	}
}
