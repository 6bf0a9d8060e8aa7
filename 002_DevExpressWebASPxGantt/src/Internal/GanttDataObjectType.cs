/*
 * Names the four kinds of data object the Gantt control handles.
 */
namespace DevExpress.Web.ASPxGantt.Internal {
	public enum GanttDataObjectType {
		Task,
		Dependency,
		Resource,
		ResourceAssignment
	}
}
