/*
 * Builds a dialog with a message label above a three-option radio list and a single OK button.
 * PopulateContentGroup creates both editors into the layout group. PrepareChildControls then fills
 * and configures the list, so List must already have been set by that point.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using DevExpress.Utils;
using DevExpress.Web.ASPxGantt;
using DevExpress.Web.ASPxGantt.Localization;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;

namespace DevExpress.Web.ASPxGantt.Forms {
	public class ConstraintViolation : GanttDialogBase {

		protected ASPxRadioButtonList List { get; private set; }
		protected ASPxLabel Label { get; private set; }

		protected override void PopulateContentGroup(LayoutGroup group) {
			Label = DialogsHelper.CreateEditor<ASPxLabel>(group.Items, "LblMessage", "dx-justification", LayoutItemCaptionLocation.Bottom, 1, true, true, Editors);
			List = DialogsHelper.CreateEditor<ASPxRadioButtonList>(group.Items, "RblChose", "dx-justification", LayoutItemCaptionLocation.Bottom, 1, true, true, Editors);
			// The caption is hidden by looking the layout item up with the same name given to
			// CreateEditor on the previous line, so the two strings must stay equal.
			MainFormLayout.FindItemOrGroupByName("RblChose").ShowCaption = DefaultBoolean.False;
		}

		protected override void PrepareChildControls() {
			base.PrepareChildControls();
			// Values 0, 1 and 2 identify the three options. ValueType int below makes the selected
			// value an int, and Value 0 preselects the first option.
			List.Items.Add(ASPxGanttLocalizer.GetString(ASPxGanttStringId.DoNothing), 0);
			List.Items.Add(ASPxGanttLocalizer.GetString(ASPxGanttStringId.DeleteDependency), 1);
			List.Items.Add(ASPxGanttLocalizer.GetString(ASPxGanttStringId.KeepDependencyAndMove), 2);
			List.RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Vertical;
			List.Border.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
			List.ValueType = typeof(int);
			List.Value = 0;
		}

		protected override void PopulateBottomItemControls(List<Control> controls) {
			ASPxButton okButton = CreateDialogButton("BtnOk", ASPxGanttStringId.OkButton);
			// The ID given to CreateDialogButton is replaced with SubmitButtonId from the base
			// class.
			okButton.ID = SubmitButtonId;
			controls.Add(okButton);
		}

		protected override string GetDialogCssClassName() {
			return "dxgtDlgConstraintViolation";
		}
	}
}
