/*
 * Declares an empty internal class in the ASPxGantt namespace.
 */
namespace DevExpress.Web.ASPxGantt {
	class GanttToolboxBitmapAccess {
	}
}
