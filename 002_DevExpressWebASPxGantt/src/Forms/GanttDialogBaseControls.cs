/*
 * Server-side Gantt dialogs share one layout built by the abstract base. CreateChildControls adds
 * a main panel, a wrapper panel and a form layout holding a content group, which each subclass
 * fills through PopulateContentGroup, and a footer row filled through PopulateBottomItemControls.
 * PrepareChildControls then sets client names, CSS classes and the default button, and calls
 * Localize, so it depends on those controls already existing. Subclass editors are created with
 * the shared Editors list passed in, and every button from CreateDialogButton joins ButtonsList;
 * both lists are handed out as arrays.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Forms;
using DevExpress.Web.Internal.Dialogs;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
using DevExpress.Web.ASPxGantt.Localization;

namespace DevExpress.Web.ASPxGantt.Forms {
	[ToolboxItem(false)]
	public abstract class GanttDialogBase : GanttDialogUserControl {
		/// <summary>
		/// Filled by CreateDialogButton, so it holds the OK and Cancel buttons plus the link
		/// buttons that subclasses create the same way.
		/// </summary>
		protected List<ASPxButton> ButtonsList = new List<ASPxButton>();
		protected List<ASPxEditBase> Editors = new List<ASPxEditBase>();
		/// <summary>
		/// Serves as both the OK button's ID and the wrapper panel's DefaultButton, which links the
		/// two; an overridden footer without a control of this ID breaks that link.
		/// </summary>
		protected const string SubmitButtonId = "SubmitButton";

		protected abstract void PopulateContentGroup(LayoutGroup group);
		protected abstract string GetDialogCssClassName();

		protected ASPxPanel MainPanel { get; private set; }
		protected ASPxPanel FormLayoutWrapper { get; private set; }
		protected IFormLayout MainFormLayout { get; private set; }

		protected string GetClientInstanceName(string name) {
			// For example, "MainPanel" becomes "dxgtDialog_MainPanel".
			return "dxgtDialog_" + name;
		}
		/// <summary>
		/// Each call runs the PopulateEditList hook on the same Editors list before copying it, so
		/// a hook that appends adds its editors again every time.
		/// </summary>
		protected override ASPxEditBase[] GetChildDxEdits() {
			PopulateEditList(Editors);
			return Editors.ToArray();
		}
		protected virtual void PopulateEditList(List<ASPxEditBase> list) { }
		protected override ASPxButton[] GetChildDxButtons() {
			PopulateButtonList(ButtonsList);
			return ButtonsList.ToArray();
		}
		protected virtual void PopulateButtonList(List<ASPxButton> list) { }
		protected override void CreateChildControls() {
			base.CreateChildControls();
			MainPanel = DialogUtils.ControlProvider.CreateControl<ASPxPanel>();
			MainPanel.ID = "dxpMainPanel";
			Controls.Add(MainPanel);
			FormLayoutWrapper = DialogUtils.ControlProvider.CreateControl<ASPxPanel>();
			MainPanel.Controls.Add(FormLayoutWrapper);
			MainFormLayout = DialogUtils.ControlProvider.CreateControl<IFormLayout>();
			MainFormLayout.Styles.LayoutGroup.Paddings.Padding = Unit.Pixel(0);
			FormLayoutWrapper.Controls.Add(MainFormLayout);
			LayoutGroup group = MainFormLayout.Items.CreateGroup(null, false);
			// Copies the left padding to the top so the group's top and left insets match.
			group.Paddings.PaddingTop = group.Paddings.PaddingLeft;
			group.CssClass = "dxgt-dialogContentGroup";
			group.GroupBoxDecoration = GroupBoxDecoration.None;
			// Subclasses add their items after the group's class and decoration are set; the
			// group-box CSS class is applied afterwards.
			PopulateContentGroup(group);
			group.GroupBoxStyle.CssClass = "dxgt-dialogFirstLGB";
			List<Control> controls = new List<Control>();
			PopulateBottomItemControls(controls);
			// Index 1 places the footer after the content group, which is the only item added so
			// far.
			LayoutItem layoutItem = MainFormLayout.Items.InsertTableView("Footer", 1, controls.ToArray());
			layoutItem.ShowCaption = DevExpress.Utils.DefaultBoolean.False;
			layoutItem.HorizontalAlign = FormLayoutHorizontalAlign.Left;
			layoutItem.ParentContainerStyle.CssClass = "dxgt-dialogFooter";
			SetupAdaptivityMode();
		}
		/// <summary>
		/// The dialog class from GetDialogCssClassName is appended to the layout's default class,
		/// and Localize runs only after the common settings are applied.
		/// </summary>
		protected override void PrepareChildControls() {
			base.PrepareChildControls();
			MainPanel.EnableClientSideAPI = true;
			MainPanel.ClientInstanceName = GetClientInstanceName("MainPanel");
			FormLayoutWrapper.DefaultButton = SubmitButtonId;
			FormLayoutWrapper.CssClass = "dxgt-dialogWrapperPanel";
			MainFormLayout.ClientInstanceName = GetClientInstanceName("FormLayout");
			RenderUtils.AppendDefaultDXClassName(MainFormLayout, GetDialogCssClassName());
			MainFormLayout.ApplyCommonSettings();
			Localize();
		}

		protected virtual void SetupAdaptivityMode() {
			MainFormLayout.SettingsAdaptivity.AdaptivityMode = FormLayoutAdaptivityMode.SingleColumnWindowLimit;
			// Once the window's inner width falls to the 420-pixel limit, the layout switches to a
			// single column.
			MainFormLayout.SettingsAdaptivity.SwitchToSingleColumnAtWindowInnerWidth = 420;
		}
		/// <summary>
		/// OK is added before Cancel, which sets their order in the footer; only OK gets
		/// SubmitButtonId, so it matches the wrapper panel's DefaultButton.
		/// </summary>
		protected virtual void PopulateBottomItemControls(List<Control> controls) {
			var btnOk = CreateDialogButton("BtnOk", ASPxGanttStringId.OkButton);
			btnOk.ID = SubmitButtonId;
			ASPxButton btnCancel = CreateDialogButton("BtnCancel", ASPxGanttStringId.CancelButton);
			controls.Add(btnOk);
			controls.Add(btnCancel);
		}
		protected virtual void Localize() { }
		/// <summary>
		/// AutoPostBack is off, so a click does not post the page back. The text comes from the
		/// localizer, and the client name follows GetClientInstanceName, so "BtnOk" becomes
		/// "dxgtDialog_BtnOk". Adding the button to ButtonsList is what exposes it through
		/// GetChildDxButtons.
		/// </summary>
		protected ASPxButton CreateDialogButton(string name, ASPxGanttStringId stringId) {
			var button = DialogUtils.ControlProvider.CreateControl<ASPxButton>();
			button.CssClass = "dxgtDlgFooterBtn";
			button.AutoPostBack = false;
			button.Text = ASPxGanttLocalizer.GetString(stringId);
			button.ClientInstanceName = GetClientInstanceName(name);
			ButtonsList.Add(button);
			return button;
		}
	}

	public class Message : GanttDialogBase {
		protected ASPxLabel message { get; private set; }
		protected override void PopulateContentGroup(LayoutGroup group) {
			message = DialogsHelper.CreateEditor<ASPxLabel>(group.Items, "LblMessage", "dx-justification",
				LayoutItemCaptionLocation.NotSet, 1, true, true, Editors);
			(MainFormLayout.FindItemOrGroupByName("LblMessage")).ShowCaption = DevExpress.Utils.DefaultBoolean.False;
		}
		protected override string GetDialogCssClassName() {
			return "dxgtDlgMessage";
		}
	}

	/// <summary>
	/// Holds a name box with an Add button and placeholder text, a multi-select resource list, and
	/// a Delete link button below them.
	/// </summary>
	public class ResourcesForm : GanttDialogBase {
		protected ASPxButtonEdit ButtonEdit { get; private set; }
		protected ASPxListBox ResourcesList { get; private set; }
		protected ASPxButton DeleteButton { get; private set; }

		protected override void PopulateContentGroup(LayoutGroup group) {
			ButtonEdit = DialogsHelper.CreateEditor<ASPxButtonEdit>(group.Items, "BtnEditAdd", "dx-justification",
				LayoutItemCaptionLocation.NotSet, 1, true, false, Editors);
			ButtonEdit.Buttons.Add(ASPxGanttLocalizer.GetString(ASPxGanttStringId.Add));
			ButtonEdit.NullText = ASPxGanttLocalizer.GetString(ASPxGanttStringId.NewResourceName);
			ResourcesList = DialogsHelper.CreateEditor<ASPxListBox>(group.Items, "LstResources", "dx-justification",
				LayoutItemCaptionLocation.NotSet, 1, true, false, Editors);
			ResourcesList.Properties.SelectionMode = ListEditSelectionMode.Multiple;
			ResourcesList.Width = Unit.Percentage(100);
			ResourcesList.Height = Unit.Pixel(150);
			// Because it is made by CreateDialogButton, it joins ButtonsList like the footer
			// buttons, but it sits in the content group and is drawn as a link.
			DeleteButton = CreateDialogButton("BtnDelete", ASPxGanttStringId.DeleteButton);
			DeleteButton.ID = "DeleteButton";
			DeleteButton.RenderMode = ButtonRenderMode.Link;
			LayoutItem buttons = DialogsHelper.CreateItem(group.Items, string.Empty, DeleteButton);
			buttons.HorizontalAlign = FormLayoutHorizontalAlign.Left;
		}
		protected override string GetDialogCssClassName() {
			return "dxgtDlgResourcesForm";
		}
	}

	/// <summary>
	/// Edits the title, the start and end date-times, the progress percentage and the resource
	/// tokens, with a link button captioned with the resource manager text.
	/// </summary>
	public class TaskEditForm : GanttDialogBase {
		protected ASPxTextBox Name { get; private set; }
		protected internal ASPxSpinEdit Percentage { get; private set; }
		protected internal ASPxDateEdit Start { get; private set; }
		protected internal ASPxDateEdit End { get; private set; }
		protected ASPxTokenBox Resources { get; private set; }
		protected ASPxButton ResourceButton { get; private set; }

		/// <summary>
		/// Assign would overwrite the root CSS class and client instance name, so both are saved
		/// first and restored after it. The display format starts as "g" (short date and time) and
		/// is replaced only by a non-empty supplied format. That format also becomes the edit
		/// format when none is set.
		/// </summary>
		private void PrepareDateEdit(ASPxDateEdit editor, DateEditProperties properties) {
			editor.DisplayFormatString = "g";
			if(properties != null) {
				var cssClass = editor.RootStyle.CssClass;
				var clientInstance = editor.ClientInstanceName;
				editor.Properties.Assign(properties);
				editor.RootStyle.CssClass = cssClass;
				editor.ClientInstanceName = clientInstance;
				if(!string.IsNullOrEmpty(properties.DisplayFormatString)) {
					editor.DisplayFormatString = properties.DisplayFormatString;
				}
			}
			if(string.IsNullOrEmpty(editor.EditFormatString)) {
				editor.EditFormatString = editor.DisplayFormatString;
			}
			editor.TimeSectionProperties.Visible = true;
		}
		/// <summary>
		/// Always configures Percentage, which is the editor every call passes in. For example, 50
		/// is shown as "50%", within a 0 to 100 range. Any supplied properties are then layered on,
		/// keeping the client name across Assign.
		/// </summary>
		private void PrepareSpinEdit(ASPxSpinEdit editor, EditPropertiesBase properties) {
			Percentage.NumberType = SpinEditNumberType.Float;
			Percentage.DisplayFormatString = "{0}%";
			Percentage.MinValue = 0;
			Percentage.MaxValue = 100;
			if(properties != null) {
				var clientInstance = editor.ClientInstanceName;
				editor.Properties.Assign(properties);
				editor.ClientInstanceName = clientInstance;
				if(!string.IsNullOrEmpty(properties.DisplayFormatString)) {
					editor.DisplayFormatString = properties.DisplayFormatString;
				}
			}
		}

		protected override void PopulateContentGroup(LayoutGroup group) {
			Name = DialogsHelper.CreateEditor<ASPxTextBox>(group.Items, "TxbName", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors);
			Start = DialogsHelper.CreateEditor<ASPxDateEdit>(group.Items, "DateStart", "dxre-dialogEditor", LayoutItemCaptionLocation.NotSet, 1, true, true, Editors);
			// With no Gantt attached, null properties leave the date editors with only these
			// defaults.
			PrepareDateEdit(Start, Gantt == null ? null : Gantt.GetStartEditProperties());
			End = DialogsHelper.CreateEditor<ASPxDateEdit>(group.Items, "DateEnd", "dxre-dialogEditor", LayoutItemCaptionLocation.NotSet, 1, true, true, Editors);
			PrepareDateEdit(End, Gantt == null ? null : Gantt.GetEndEditProperties());
			Percentage = DialogsHelper.CreateEditor<ASPxSpinEdit>(group.Items, "SpnPercentage", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors);
			PrepareSpinEdit(Percentage, Gantt == null ? null : Gantt.GetProgressEditProperties());
			Resources = DialogsHelper.CreateEditor<ASPxTokenBox>(group.Items, "TkbResources", "dx-justification", LayoutItemCaptionLocation.Left, 1, true, true, Editors);
			Resources.AllowCustomTokens = false;

			ResourceButton = CreateDialogButton("BtnResources", ASPxGanttStringId.ResourceManager);
			ResourceButton.ID = "ResourcesButton";
			ResourceButton.RenderMode = ButtonRenderMode.Link;
			LayoutItem item = DialogsHelper.CreateItem(group.Items, "ButtonResources", ResourceButton);
			item.HorizontalAlign = FormLayoutHorizontalAlign.Left;
			item.ShowCaption = DevExpress.Utils.DefaultBoolean.False;
		}
		/// <summary>
		/// Captions are found by layout item name, so these names must match the ones passed to
		/// CreateEditor above.
		/// </summary>
		protected override void Localize() {
			DialogsHelper.LocalizeField(MainFormLayout, "TxbName", ASPxGanttStringId.Title, "");
			DialogsHelper.LocalizeField(MainFormLayout, "SpnPercentage", ASPxGanttStringId.Progress, "");
			DialogsHelper.LocalizeField(MainFormLayout, "DateStart", ASPxGanttStringId.Start, "");
			DialogsHelper.LocalizeField(MainFormLayout, "DateEnd", ASPxGanttStringId.End, "");
			DialogsHelper.LocalizeField(MainFormLayout, "TkbResources", ASPxGanttStringId.Resources, "");
		}
		protected override string GetDialogCssClassName() {
			return "dxgtDlgTaskEditForm";
		}
	}
}
