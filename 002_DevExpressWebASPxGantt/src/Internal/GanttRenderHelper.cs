/*
 * Supplies rendering details for an ASPxGantt. It copies the Gantt's attributes, client visibility
 * and style onto a GanttControl. It builds CSS class names for the Gantt's inner containers and
 * creates the embedded tree list. Every class name is the prefix from the Gantt's Styles followed
 * by a short fixed postfix, so changing a postfix changes the emitted class name.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using DevExpress.Utils.Design;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.ASPxTreeList;
namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttRenderHelper {
		internal const string GanttMenuContainerClassPostfix = "GMC";
		internal const string GanttContainerClassPostfix = "GC";
		internal const string GanttChartContainerClassPostfix = "GCC";
		internal const string GanttTreeListContainerClassPostfix = "TLC";
		internal const string GanttSeparatorContainerClassPostfix = "SC";
		internal const string GanttSeparatorDivClassPostfix = "SP";
		internal const string GanttSeparatorBarClassPostfix = "SPB";
		public GanttRenderHelper(ASPxGantt gantt) {
			Gantt = gantt;
		}
		public ASPxGantt Gantt { get; private set; }
		public void AssignMainControlAttributes(GanttControl control) {
			// Attributes are copied first, and visibility is then set from whether the Gantt is
			// visible on the client.
			RenderUtils.AssignAttributes((WebControl)Gantt, (WebControl)control);
			RenderUtils.SetVisibility((WebControl)control, Gantt.IsClientVisible(), true);
		}
		public void AssignMainControlStyle(GanttControl control) {
			GetMainControlStyle().AssignToControl((WebControl)control);
		}
		public AppearanceStyleBase GetMainControlStyle() {
			return Gantt.GetControlStyle();
		}
		public string GetGanttMenuContainerClassName() {
			// With a prefix X the result is XGMC; the other class-name getters differ only in
			// their postfix.
			return Styles.GetCssClassNamePrefix() + GanttMenuContainerClassPostfix;
		}
		public string GetGanttContainerClassName() {
			return Styles.GetCssClassNamePrefix() + GanttContainerClassPostfix;
		}
		public string GetGanttChartContainerClassName() {
			return Styles.GetCssClassNamePrefix() + GanttChartContainerClassPostfix;
		}
		public string GetGanttTreeListContainerClassName() {
			return Styles.GetCssClassNamePrefix() + GanttTreeListContainerClassPostfix;
		}
		public string GetGanttSeparatorContainerClassName() {
			return Styles.GetCssClassNamePrefix() + GanttSeparatorContainerClassPostfix;
		}
		public string GetGanttSeparatorDivClassName() {
			return Styles.GetCssClassNamePrefix() + GanttSeparatorDivClassPostfix;
		}
		public string GetGanttSeparatorBarClassName() {
			return Styles.GetCssClassNamePrefix() + GanttSeparatorBarClassPostfix;
		}
		public virtual GanttTreeList CreateTreeList() {
			// Setup is delegated to the Gantt's initializer, so the tree list's configuration
			// comes from the Gantt rather than from this helper.
			TreeListInitializer initializer = Gantt.CreateTreeListInitializer();
			return initializer.CreateAndInitializeTreeList();
		}
		protected internal GanttStyles Styles {
			get {
				// Read from the Gantt on every access, so the class names follow the Gantt's
				// current styles.
				return Gantt.Styles;
			}
		}
	}
}
