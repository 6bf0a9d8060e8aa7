/*
 * Supplies default popup styles for Gantt dialogs. The modal background copies the "ModalBackLite"
 * style and then forces opacity to 1. The content area keeps the base style but sets every padding
 * to zero pixels.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using DevExpress.Web.Rendering;

namespace DevExpress.Web.ASPxGantt {
	public class GanttDialogFormStyles : PopupControlStyles {
		public GanttDialogFormStyles(ISkinOwner owner) : base(owner) {
		}

		protected internal override PopupControlModalBackgroundStyle GetDefaultModalBackgroundStyle() {
			PopupControlModalBackgroundStyle style = new PopupControlModalBackgroundStyle();
			style.CopyFrom(CreateStyleByName("ModalBackLite"));
			style.Opacity = 1;
			return style;
		}

		protected internal override PopupWindowContentStyle GetDefaultContentStyle() {
			PopupWindowContentStyle style = base.GetDefaultContentStyle();
			style.Paddings.Assign(new Paddings(Unit.Pixel(0)));
			return style;
		}
	}
}
