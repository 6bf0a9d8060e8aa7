/*
 * Lists client-side Gantt commands; their positions from 0 also set GanttPopupMenuItemCommand
 * values.
 */
namespace DevExpress.Web.ASPxGantt.Internal {

	public enum GanttClientCommand {
		CreateTask,
		CreateSubTask,
		RemoveTask,
		RemoveDependency,

		TaskInformation,
		TaskAddContextItem,

		Undo,
		Redo,

		ZoomIn,
		ZoomOut,

		FullScreen,
		CollapseAll,
		ExpandAll
	}
}
