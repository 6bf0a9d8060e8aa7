/*
 * Adapts the shared dialog layout to the Gantt control. For example, the instance name "X" becomes
 * "dxgtDialog_X", CSS classes get the "dxgt-" prefix, and enum captions come from the Gantt
 * localizer.
 */
using System;
using System.ComponentModel;
using System.Text;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;

namespace DevExpress.Web.ASPxGantt.Forms {
	[ToolboxItem(false)]
	public class GanttDialogFormLayout : DialogFormLayoutBase {
		public override string GetClientInstanceName(string name) {
			return GanttStyles.DialogClassName + "_" + name;
		}

		public override string GetControlCssPrefix() {
			return "dxgt-";
		}

		public override string GetLocalizedText(Enum value) {
			return DevExpress.Web.ASPxGantt.Localization.ASPxGanttLocalizer.GetString((DevExpress.Web.ASPxGantt.Localization.ASPxGanttStringId)value);
		}
	}
}
