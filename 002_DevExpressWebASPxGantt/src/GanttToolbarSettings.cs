/*
 * Holds the toolbar options of a Gantt control: visibility, alignment (Left by default) and the
 * item collection. Visible and Alignment use the base property store and call LayoutChanged only
 * on a real change. Items is kept in a field outside that store and is created lazily. Assign
 * copies both scalars and then the items.
 */
using System;
using System.Web.UI;
using DevExpress.Web.ASPxGantt;
using System.ComponentModel;

namespace DevExpress.Web.ASPxGantt {
	public class GanttToolbarSettings : GanttSettingsBase {
		public GanttToolbarSettings(ASPxGantt gantt) : base(gantt) {
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(true)]
		public bool Visible {
			get { return GetBoolProperty("Visible", true); }
			set {
				if(value != Visible) {
					SetBoolProperty("Visible", true, value);
					LayoutChanged();
				}
			}
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(GanttToolbarAlignment.Left)]
		public GanttToolbarAlignment Alignment {
			get { return GetEnumProperty<GanttToolbarAlignment>("Alignment", GanttToolbarAlignment.Left); }
			set {
				if(value != Alignment) {
					SetEnumProperty("Alignment", GanttToolbarAlignment.Left, value);
					LayoutChanged();
				}
			}
		}

		[Description(""), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		MergableProperty(false), AutoFormatDisable, Category("Toolbar"),
		Themeable(false),
		Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", "System.Drawing.Design.UITypeEditor,System.Drawing")
		]
		public GanttToolbarItemCollection Items {
			get {
				// Creating the collection on first access means Items never returns null, so
				// Assign can call Items.Assign on either side without a null check.
				if(items == null) {
					items = new GanttToolbarItemCollection();
				}
				return items;
			}
		}

		GanttToolbarItemCollection items;

		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);
			GanttToolbarSettings toolbarSettings = source as GanttToolbarSettings;
			if(toolbarSettings != null) {
				Visible = toolbarSettings.Visible;
				Alignment = toolbarSettings.Alignment;
				Items.Assign(toolbarSettings.Items);
			}
		}
	}
}
