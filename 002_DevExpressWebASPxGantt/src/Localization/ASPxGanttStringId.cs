/*
 * Identifies each localizable Gantt string, from dialog buttons and field captions to menu,
 * confirmation, warning and toolbar texts. The values count from 0 in declaration order, starting
 * with OkButton.
 */
namespace DevExpress.Web.ASPxGantt.Localization {
	public enum ASPxGanttStringId {
		OkButton,
		CancelButton,
		DeleteButton,
		ResourceManager,
		Title,
		Start,
		End,
		Progress,
		Resources,
		Add,
		NewTask,
		NewSubtask,
		TaskDetails,
		DeleteTask,
		DeleteDependency,
		DoNothing,
		KeepDependencyAndMove,
		TaskLinkedWarning,
		TaskCriticalLinkedWarning,
		TaskDeleteConfirmation,
		DependencyDeleteConfirmation,
		ResourcesDeleteConfirmation,
		NewResourceName,
		QuarterAbbreviation,
		Undo,
		Redo,
		ExpandAll,
		CollapseAll,
		AddNewTask,
		DeleteSelectedTask,
		ZoomIn,
		ZoomOut,
		FullScreen
	}
}
