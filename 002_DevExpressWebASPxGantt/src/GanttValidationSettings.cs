/*
 * Holds two validation switches of a Gantt control, dependency validation and automatic parent
 * task updates, both false by default. The setters call LayoutChanged only on a real change.
 * Assign copies both switches, and GetClientInfo sends them under its own key names.
 */
using System.Collections;
using System.ComponentModel;

namespace DevExpress.Web.ASPxGantt {
	public class GanttValidationSettings : GanttSettingsBase {
		public GanttValidationSettings(ASPxGantt gantt) : base(gantt) {
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(false)]
		public bool EnableDependencyValidation {
			get { return GetBoolProperty("EnableDependencyValidation", false); }
			set {
				if(value != EnableDependencyValidation) {
					SetBoolProperty("EnableDependencyValidation", false, value);
					LayoutChanged();
				}
			}
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(false), AutoFormatDisable]
		public bool AutoUpdateParentTasks {
			get { return GetBoolProperty("AutoUpdateParentTasks", false); }
			set {
				if(value != AutoUpdateParentTasks) {
					SetBoolProperty("AutoUpdateParentTasks", false, value);
					LayoutChanged();
				}
			}
		}

		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);

			GanttValidationSettings validationSettings = source as GanttValidationSettings;
			if(validationSettings != null) {
				EnableDependencyValidation = validationSettings.EnableDependencyValidation;
				AutoUpdateParentTasks = validationSettings.AutoUpdateParentTasks;
			}
		}

		protected internal virtual object GetClientInfo() {
			Hashtable info = new Hashtable();
			// The client key for EnableDependencyValidation is validateDependencies, not the
			// property name, so the two cannot be matched by name.
			info["validateDependencies"] = EnableDependencyValidation;
			info["autoUpdateParentTasks"] = AutoUpdateParentTasks;
			return info;
		}
	}
}
