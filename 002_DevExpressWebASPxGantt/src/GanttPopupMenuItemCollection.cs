/*
 * Holds the Gantt popup menu items, can refill itself with a default set, and converts its items
 * into hashtables. Every CreateItem overload funnels into the five-argument one, and unspecified
 * options default to false or an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DevExpress.Utils;
using System.Collections;
using DevExpress.Web.ASPxGantt.Localization;

namespace DevExpress.Web.ASPxGantt {
	public class GanttPopupMenuItemCollection : Collection<GanttPopupMenuItem> {
		protected internal GanttPopupMenuItemCollection()
			: base() {
		}
		public void CreateDefaultItems() {
			// Clearing first means a second call replaces the defaults instead of appending
			// another copy.
			Clear();
			List<GanttPopupMenuItem> items = new List<GanttPopupMenuItem>();
			// Command names are the numeric value of GanttPopupMenuItemCommand written as a
			// string. The Add item carries New Task and New Subtask as children, so the result has
			// four top-level items: Add, Task Details, Delete Task and Delete Dependency.
			GanttPopupMenuItem newTaskItem = CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.Add), ((int)GanttPopupMenuItemCommand.Add).ToString(), "Add");
			newTaskItem.Items.Add(CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.NewTask), ((int)GanttPopupMenuItemCommand.NewTask).ToString(), "AddTask"));
			newTaskItem.Items.Add(CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.NewSubtask), ((int)GanttPopupMenuItemCommand.NewSubTask).ToString(), "AddSubTask"));
			items.Add(newTaskItem);
			// The ellipsis is appended in code after the localized text.
			items.Add(CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.TaskDetails) + "...", ((int)GanttPopupMenuItemCommand.TaskProperty).ToString(), "TaskDetails"));
			items.Add(CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.DeleteTask), ((int)GanttPopupMenuItemCommand.DeleteTask).ToString(), "Delete"));
			items.Add(CreateItem(ASPxGanttLocalizer.GetString(ASPxGanttStringId.DeleteDependency), ((int)GanttPopupMenuItemCommand.DeleteDependency).ToString(), "DeleteDependency"));
			// Added in one call, in the order built above.
			Add(items.ToArray());
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName) {
			return CreateItem(text, commandName, false, "");
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup) {
			return CreateItem(text, commandName, beginGroup, "");
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName, string imageName) {
			return CreateItem(text, commandName, false, imageName);
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup, string imageName) {
			return CreateItem(text, commandName, beginGroup, imageName, "");
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName, string imageName, string checkedGroupName ) {
			return CreateItem(text, commandName, false, imageName, checkedGroupName);
		}
		protected GanttPopupMenuItem CreateItem(string text, string commandName, bool beginGroup, string imageName, string checkedGroupName) {
			GanttPopupMenuItem item = new GanttPopupMenuItem(text, commandName);
			item.BeginGroup = beginGroup;
			item.ImageName = imageName;
			item.CheckedGroupName = checkedGroupName;
			return item;
		}
		protected internal List<Hashtable> Serialize() {
			// Builds one hashtable per top-level item, in collection order; any nesting is
			// whatever each item's own Serialize produces.
			List<Hashtable> res = new List<Hashtable>();
			foreach(GanttPopupMenuItem item in this) {
				res.Add(item.Serialize());
			}
			return res;
		}
	}
}
