/*
 * Supplies dialog helpers for the Gantt control: styling hooks for form layout groups and items,
 * plus a control provider that says which concrete type to create for each requested control type.
 * The provider is built once in the constructor. It links each created popup to the Gantt and each
 * created form layout back to itself.
 */
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
using DevExpress.Web.Internal.Dialogs;
using DevExpress.Web.Internal.LayoutBuilder;
using DevExpress.Web.FormLayout;
using System.Collections.Generic;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Forms;
using DevExpress.Web.ASPxGantt.Internal;

namespace DevExpress.Web.ASPxGantt {
	public class GanttDialogUtils : IDialogUtils {
		public GanttDialogUtils(ASPxGantt gantt) {
			// CreateControlProvider is virtual and called from the constructor, so an override
			// runs before any derived constructor body and cannot rely on fields that body sets.
			this.ControlProvider = CreateControlProvider(gantt);
		}
		protected virtual DialogControlProvider CreateControlProvider(ASPxGantt gantt) {
			return new ControlProviderImpl(gantt);
		}
		public DialogControlProvider ControlProvider { get; private set; }
		public virtual void SetLayoutGroupCssClass(LayoutGroup group, string className) {
			group.CssClass = className;
		}
		public virtual void SetLayoutItemCssClass(LayoutItem item, string className) {
			item.CssClass = className;
		}
		/// <summary>
		/// Empty here, as is SetButtonSmallSize; subclasses can override them to change layout
		/// orientation or button size.
		/// </summary>
		public virtual void SetFormLayoutVertical(IFormLayout formLayout) {
		}
		public virtual void SetButtonSmallSize(ASPxButton button) {
		}
		#region ControlProviderImpl
		class ControlProviderImpl : DialogControlProvider {
			protected ASPxGantt Gantt { get; private set; }
			public ControlProviderImpl(ASPxGantt gantt) {
				Gantt = gantt;
			}
			protected override void RegisterKnownTypes() {
				// Each call maps a requested type to the type to create, optionally under a string
				// key and with an initializer; most entries map a type to itself.
				RegisterControl<ASPxRoundPanel, ASPxRoundPanel>();
				RegisterControl<ASPxDropDownEdit, ASPxDropDownEdit>();
				RegisterControl<ASPxBinaryImage, ASPxBinaryImage>();
				RegisterControl<ASPxListBox, ASPxListBox>();
				RegisterControl<ASPxColorEdit, ASPxColorEdit>();
				RegisterControl<ASPxComboBox, ASPxComboBox>();
				RegisterControl<ASPxTextBox, ASPxTextBox>();
				RegisterControl<ASPxTokenBox, ASPxTokenBox>();
				RegisterControl<ASPxSpinEdit, ASPxSpinEdit>();
				RegisterControl<ASPxTimeEdit, ASPxTimeEdit>();
				RegisterControl<ASPxDateEdit, ASPxDateEdit>();
				RegisterControl<ASPxCheckBox, ASPxCheckBox>();
				RegisterControl<ASPxRadioButton, ASPxRadioButton>();
				RegisterControl<ASPxRadioButtonList, ASPxRadioButtonList>();
				RegisterControl<ASPxCheckBoxList, ASPxCheckBoxList>();
				RegisterControl<ASPxMemo, ASPxMemo>();
				RegisterControl<ASPxLabel, ASPxLabel>();
				RegisterControl<ASPxButton, ASPxButton>();
				// ASPxButton is registered a second time under a key, alongside the unkeyed entry
				// above.
				RegisterControl<ASPxButton, ASPxButton>("buttonWithImage");
				RegisterControl<ASPxButtonEdit, ASPxButtonEdit>();
				RegisterControl<ASPxHiddenField, ASPxHiddenField>();
				RegisterControl<ASPxPanel, ASPxPanel>();
				RegisterControl<EditButton, EditButton>();
				RegisterControl<ListEditItem, ListEditItem>();
				RegisterControl<ASPxPopupControl, ASPxPopupControl>("folderManagerPopup");
				RegisterControl<ContentControl, PopupControlContentControl>("popupControlContentControl");
				RegisterControl<LayoutItemBase, EmptyLayoutItem>("emptyLayoutItem");
				RegisterControl<LayoutItem, LayoutItem>();
				RegisterControl<TabbedLayoutGroup, TabbedLayoutGroup>();
				RegisterControl<LayoutGroup, LayoutGroup>();
				RegisterControl<TabPage, TabPage>();
				RegisterControl<ASPxPageControl, ASPxPageControl>();
				// Points each created form layout back to this provider.
				RegisterControl<IFormLayout, GanttDialogFormLayout>(fl => {
					fl.ControlProvider = this;
				});
				// The unkeyed popup request produces a GanttDialogControl: modal, draggable,
				// fading in, closed by its close button or Escape, and centered in the browser
				// window. Gantt.ID is read here, so the provider needs a non-null Gantt when a
				// popup is created.
				RegisterControl<ASPxPopupControl, GanttDialogControl>(pc => {
					pc.Gantt = Gantt;
					pc.AllowDragging = true;
					pc.EnableClientSideAPI = true;
					pc.PopupAnimationType = AnimationType.Fade;
					pc.Modal = true;
					pc.CloseAction = CloseAction.CloseButton;
					pc.CloseOnEscape = true;
					pc.PopupHorizontalAlign = PopupHorizontalAlign.WindowCenter;
					pc.PopupVerticalAlign = PopupVerticalAlign.WindowCenter;
					pc.PopupElementID = Gantt.ID;
					pc.PopupAction = PopupAction.None;
					// Every dialog popup gets this same fixed ID.
					pc.ID = "GTDC";
					// Mobile Media
					pc.SettingsAdaptivity.Mode = PopupControlAdaptivityMode.OnWindowInnerWidth;
					// With OnWindowInnerWidth the adaptive settings follow the window's inner
					// width, here with a 300-pixel minimum width.
					pc.SettingsAdaptivity.MinWidth = System.Web.UI.WebControls.Unit.Pixel(300);
					pc.SettingsAdaptivity.VerticalAlign = PopupAdaptiveVerticalAlign.WindowCenter;
					pc.SettingsAdaptivity.HorizontalAlign = PopupAdaptiveHorizontalAlign.WindowCenter;
				});
				// Registered with a factory that builds the view from a sequence of controls.
				RegisterControl<DialogTableView, IEnumerable<System.Web.UI.Control>>(controls => new DialogTableView(controls));
			}
		}
		#endregion
	}
}
