/*
 * Base class for user controls that make up the content of Gantt dialogs. Initialize supplies an
 * owner that provides the dialog utilities. The hosting Gantt is found by walking up the parent
 * chain. ForceInit and ForceLoad let the dialog run framework initialization and the load step on
 * demand, and the load step ensures child controls exist.
 */
using System;
using System.Web;
using System.Web.UI;
using DevExpress.Web.Localization;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using DevExpress.Web.Rendering;
using DevExpress.Web.Internal.Dialogs;
using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;

namespace DevExpress.Web.ASPxGantt {
	[ToolboxItem(false)]
	public abstract class GanttDialogUserControl : UserControl, IDialogFormElementRequiresLoad, IDialogUserControl {
		ASPxGantt gantt;
		protected IDialogUtilsOwner Owner { get; private set; }
		protected GanttDialogUtils DialogUtils {
			// Requires Initialize to have run and the owner to return a GanttDialogUtils;
			// otherwise the read throws.
			get { return (GanttDialogUtils)Owner.GetDialogUtils(); }
		}
		protected ASPxGantt Gantt {
			get {
				// Only a Gantt that was found is cached, so a null result is searched for again on
				// the next read.
				if(gantt == null)
					gantt = FindParentGantt();
				return gantt;
			}
		}
		public override string ClientID {
			get {
				return ClientIDHelper.GenerateClientID(this, base.ClientID);
			}
		}
		protected override void OnInit(EventArgs e) {
			ClientIDHelper.UpdateClientIDMode(this);
			base.OnInit(e);
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			PrepareChildControls();
		}
		protected virtual ASPxButton[] GetChildDxButtons() {
			// Both return empty arrays here; subclasses override them to list their own buttons
			// and editors.
			return new ASPxButton[] { };
		}
		protected virtual ASPxEditBase[] GetChildDxEdits() {
			return new ASPxEditBase[] { };
		}
		ASPxGantt FindParentGantt() {
			Control c = this.Parent;
			while(c != null) {
				if(c is ASPxGantt) return (ASPxGantt)c;
				c = c.Parent;
			}
			return null;
		}
		protected virtual void PrepareChildControls() {
			this.EnsureChildControls();
		}
		protected void AddTemplateToControl(Control destinationContainer, ITemplate template) {
			// Does nothing when either the template or the container is null.
			if(template == null || destinationContainer == null) return;
			template.InstantiateIn(destinationContainer);
		}
		void IDialogFormElementRequiresLoad.ForceInit() {
			this.FrameworkInitialize();
		}
		void IDialogFormElementRequiresLoad.ForceLoad() {
			this.OnLoad(EventArgs.Empty);
		}
		public void Initialize(IDialogUtilsOwner owner) {
			this.Owner = owner;
		}
	}
}
