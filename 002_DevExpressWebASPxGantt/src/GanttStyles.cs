/*
 * Gantt style container that gives its CSS classes the "dxgt" prefix and exposes the dialog and
 * system class names as constants, the dialog one being used by the dialog form layout.
 */
using System.Web.UI;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt;

namespace DevExpress.Web.ASPxGantt {
	public class GanttStyles : StylesBase {
		const string ClassNamePrefix = "dxgt";
		public const string DialogClassName = "dxgtDialog";
		public const string SystemClassName = "dxgtControlSys";

		public GanttStyles(ISkinOwner owner) : base(owner) { }

		protected internal override string GetCssClassNamePrefix() {
			return ClassNamePrefix;
		}
	}
}
