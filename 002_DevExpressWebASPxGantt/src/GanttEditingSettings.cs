/*
 * Holds a Gantt control's edit permissions as nine boolean options, each true by default and
 * stored through the base class's property helpers. Each setter writes and calls LayoutChanged
 * only when the value actually changes, so assigning the same value again causes no relayout.
 * Assign copies every option from another editing settings object. GetClientInfo packs the options
 * into a hashtable in which the master Enabled switch gates each individual permission.
 */
using System.Collections;
using System.ComponentModel;

namespace DevExpress.Web.ASPxGantt {
	public class GanttEditingSettings : GanttSettingsBase {
		public GanttEditingSettings(ASPxGantt gantt) : base(gantt) {
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(true)]
		public bool Enabled {
			get { return GetBoolProperty("Enabled", true); }
			set {
				// The default true is passed to both GetBoolProperty and SetBoolProperty. These
				// two arguments must stay in step with each other and with the DefaultValue
				// attribute, and the same holds for every option below.
				if(value != Enabled) {
					SetBoolProperty("Enabled", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can update tasks."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowTaskUpdate {
			get { return GetBoolProperty("AllowTaskUpdate", true); }
			set {
				if(value != AllowTaskUpdate) {
					SetBoolProperty("AllowTaskUpdate", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can insert tasks."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowTaskInsert {
			get { return GetBoolProperty("AllowTaskInsert", true); }
			set {
				if(value != AllowTaskInsert) {
					SetBoolProperty("AllowTaskInsert", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can delete tasks."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowTaskDelete {
			get { return GetBoolProperty("AllowTaskDelete", true); }
			set {
				if(value != AllowTaskDelete) {
					SetBoolProperty("AllowTaskDelete", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can insert dependencies."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowDependencyInsert {
			get { return GetBoolProperty("AllowDependencyInsert", true); }
			set {
				if(value != AllowDependencyInsert) {
					SetBoolProperty("AllowDependencyInsert", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can delete dependencies."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowDependencyDelete {
			get { return GetBoolProperty("AllowDependencyDelete", true); }
			set {
				if(value != AllowDependencyDelete) {
					SetBoolProperty("AllowDependencyDelete", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can update resources."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowResourceUpdate {
			get { return GetBoolProperty("AllowResourceUpdate", true); }
			set {
				if(value != AllowResourceUpdate) {
					SetBoolProperty("AllowResourceUpdate", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can insert resources."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowResourceInsert {
			get { return GetBoolProperty("AllowResourceInsert", true); }
			set {
				if(value != AllowResourceInsert) {
					SetBoolProperty("AllowResourceInsert", true, value);
					LayoutChanged();
				}
			}
		}

		[Description("Specifies whether users can delete resources."), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowResourceDelete {
			get { return GetBoolProperty("AllowResourceDelete", true); }
			set {
				if(value != AllowResourceDelete) {
					SetBoolProperty("AllowResourceDelete", true, value);
					LayoutChanged();
				}
			}
		}

		public override void Assign(GanttSettingsBase source) {
			// The base part is copied first. A source of another settings type gets only the base
			// part, because the as cast yields null and the block is skipped.
			base.Assign(source);

			GanttEditingSettings editingSettings = source as GanttEditingSettings;
			if(editingSettings != null) {
				// Each copy goes through the property setter, so every option that differs
				// triggers its own LayoutChanged call.
				Enabled = editingSettings.Enabled;
				AllowTaskUpdate = editingSettings.AllowTaskUpdate;
				AllowTaskInsert = editingSettings.AllowTaskInsert;
				AllowTaskDelete = editingSettings.AllowTaskDelete;
				AllowDependencyInsert = editingSettings.AllowDependencyInsert;
				AllowDependencyDelete = editingSettings.AllowDependencyDelete;
				AllowResourceUpdate = editingSettings.AllowResourceUpdate;
				AllowResourceInsert = editingSettings.AllowResourceInsert;
				AllowResourceDelete = editingSettings.AllowResourceDelete;
			}
		}

		/// <summary>
		/// Enabled is sent on its own and also ANDed into every permission, so the client gets
		/// already-resolved values. For example, with Enabled false and AllowTaskDelete true,
		/// allowTaskDelete is sent as false.
		/// </summary>
		protected internal virtual object GetClientInfo() {
			Hashtable info = new Hashtable();
			info["enabled"] = Enabled;
			info["allowTaskUpdate"] = Enabled && AllowTaskUpdate;
			info["allowTaskInsert"] = Enabled && AllowTaskInsert;
			info["allowTaskDelete"] = Enabled && AllowTaskDelete;
			info["allowDependencyInsert"] = Enabled && AllowDependencyInsert;
			info["allowDependencyDelete"] = Enabled && AllowDependencyDelete;
			info["allowResourceUpdate"] = Enabled && AllowResourceUpdate;
			info["allowResourceInsert"] = Enabled && AllowResourceInsert;
			info["allowResourceDelete"] = Enabled && AllowResourceDelete;
			return info;
		}
	}
}
