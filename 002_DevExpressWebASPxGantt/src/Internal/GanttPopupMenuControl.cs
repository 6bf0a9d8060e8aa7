/*
 * Hosts the Gantt's popup menu as a child control. CreateControlHierarchy creates the menu through
 * the overridable CreateMenuControl and gives it a fixed ID. If the menu implements IPopupMenuExt,
 * it limits the menu to the Gantt feature set. It then adds the menu to Controls and applies the
 * shared settings. ClearControlFields drops the reference so the next hierarchy build starts
 * fresh.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt;

namespace DevExpress.Web.ASPxGantt.Internal {
	[ToolboxItem(false)]
	public class GanttPopupMenuControl : ASPxWebControlBase {
		public GanttPopupMenuControl(ASPxGantt gantt) {
			this.Gantt = gantt;
		}
		public ASPxPopupMenu PopupMenu { get; private set; }
		protected ASPxGantt Gantt { get; private set; }
		protected override void ClearControlFields() {
			base.ClearControlFields();
			this.PopupMenu = null;
		}
		protected override void CreateControlHierarchy() {
			base.CreateControlHierarchy();
			this.PopupMenu = CreateMenuControl();
			this.PopupMenu.ID = "GTPUM";
			var iPopupMenuExt = PopupMenu as IPopupMenuExt;
			if (iPopupMenuExt != null) {
				iPopupMenuExt.AvailableItemsFeatures = MenuSamplesFlags.PopupMenuFeaturesGanttSet;
			}
			Controls.Add(PopupMenu);
			SetupMenuControl();
		}
		/// <summary>
		/// Subclasses can return another menu type; the feature flags are applied only if that type
		/// implements IPopupMenuExt.
		/// </summary>
		protected virtual ASPxPopupMenu CreateMenuControl() {
			return new ASPxPopupMenuExt();
		}
		protected void SetupMenuControl() {
			// Accessibility markup is turned off only on touch platforms. HTML encoding follows
			// the owning Gantt, and view state is disabled.
			this.PopupMenu.AccessibilityCompliant = !DevExpress.Web.Internal.RenderUtils.Browser.Platform.IsTouchUI;
			this.PopupMenu.EnableScrolling = true;
			this.PopupMenu.CloseAction = PopupMenuCloseAction.OuterMouseClick;
			this.PopupMenu.EncodeHtml = Gantt.EncodeHtml;
			this.PopupMenu.EnableViewState = false;
			this.PopupMenu.ClientSideEvents.ItemClick = "function(){}";
		}
	}
}
