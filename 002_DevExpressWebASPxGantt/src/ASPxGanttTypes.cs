/*
 * Declares the public enums and event-handler delegates of the Gantt control, and internal enums
 * for data-source edit modes and for the fields of tasks, dependencies, resources and resource
 * assignments. Unless a value is given, each member takes its position in declaration order,
 * counting from 0.
 */
using System;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxGantt.Internal;
using DevExpress.Web.ASPxGantt.Localization;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt {
	/// <summary>
	/// First is 0 and Last is 4, so code that reads these as integers depends on this order.
	/// </summary>
	public enum DayOfWeekMonthlyOccurrence { First, Second, Third, Forth, Last }
	public enum GanttTaskTitlePosition { Inside, Outside, None }
	public enum GanttViewType { TenMinutes, Hours, SixHours, Days, Weeks, Months, Quarter, Years }
	public enum GanttToolbarAlignment { Left, Justify, Right }
	/// <summary>
	/// Context-menu commands, numbered as the client commands they run.
	/// </summary>
	public enum GanttPopupMenuItemCommand {
		/// <summary>
		/// Each member takes the integer of the client command it runs, so NewTask is 0,
		/// TaskProperty is 4 and Add is 5. Reordering GanttClientCommand changes these values too.
		/// </summary>
		Add = GanttClientCommand.TaskAddContextItem,
		NewTask = GanttClientCommand.CreateTask,
		NewSubTask = GanttClientCommand.CreateSubTask,
		TaskProperty = GanttClientCommand.TaskInformation,
		DeleteTask = GanttClientCommand.RemoveTask,
		DeleteDependency = GanttClientCommand.RemoveDependency
	}
	/// <summary>
	/// January is 0, one less than the 1-based Month number of DateTime, so the two cannot be cast
	/// into each other directly.
	/// </summary>
	public enum Month { January, February, March, April, May, June, July, August, September, October, November, December }

	public delegate void ASPxGanttDataUpdateEventHandler(object sender, GanttDataUpdateEventArgs e);
	public delegate void GanttCustomJSPropertiesEventHandler(object sender, GanttCustomJSPropertiesEventArgs e);
	public delegate void GanttItemInsertedEventHandler(object sender, GanttItemInsertedEventArgs e);
}

namespace DevExpress.Web.ASPxGantt.Internal {

	public enum DataSourceEditingMode { Insert, Update, Delete }
	/// <summary>
	/// The key field common to every mapping; 0, as the key of each field enum below.
	/// </summary>
	public enum GanttFields { ID = 0 }
	public enum GanttTaskDependencyProperty { ID, PredecessorID, SuccessorID, DependencyType }
	public enum GanttTaskField { Key, ParentKey, Title, Start, End, Progress, Color }
	public enum GanttTaskResourceProperty { ID, Name, Color }
	public enum GanttTaskResourceAssignmentProperty { ID, TaskID, ResourceID }
}
