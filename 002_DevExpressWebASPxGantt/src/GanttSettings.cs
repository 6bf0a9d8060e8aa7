/*
 * Holds the Gantt view options that are sent to the client and can be read back from client state.
 * Setters raise LayoutChanged, which forwards to Changed, only when the value differs.
 * GetClientInfo packs the options and several fixed flags into a Hashtable, and LoadFromState
 * applies three of those keys back.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Collections;
using System.Globalization;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxGantt {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class GanttSettingsBase : PropertiesBase {
		internal GanttSettingsBase(IPropertiesOwner gantt) : base(gantt) { }
		protected ASPxGantt Gantt { get { return Owner as ASPxGantt; } }

		protected void LayoutChanged() {
			Changed();
		}
		/// <summary>
		/// This is an overload, not an override of PropertiesBase.Assign, and base.Assign resolves
		/// to the PropertiesBase version.
		/// </summary>
		public virtual void Assign(GanttSettingsBase source) {
			base.Assign(source);
		}
	}
	public class GanttViewSettings : GanttSettingsBase {
		public GanttViewSettings(ASPxGantt gantt) : base(gantt) { }

		[
		DefaultValue(GanttViewType.Days),
		Description(""),
		NotifyParentProperty(true),
		]
		public GanttViewType ViewType {
			get { return GetEnumProperty<GanttViewType>("ViewType", GanttViewType.Days); }
			set {
				if(value != ViewType) {
					SetEnumProperty("ViewType", GanttViewType.Days, value);
					LayoutChanged();
				}
			}
		}
		[
		DefaultValue(GanttTaskTitlePosition.Inside),
		Description(""),
		NotifyParentProperty(true),
		]
		public GanttTaskTitlePosition TaskTitlePosition {
			get { return GetEnumProperty<GanttTaskTitlePosition>("TaskTitlePosition", GanttTaskTitlePosition.Inside); }
			set {
				if(value != TaskTitlePosition) {
					SetEnumProperty("TaskTitlePosition", GanttTaskTitlePosition.Inside, value);
					LayoutChanged();
				}
			}
		}
		[
		DefaultValue(true),
		Description(""),
		NotifyParentProperty(true),
		AutoFormatDisable
		]
		public bool ShowResources {
			get { return GetBoolProperty("ShowResources", true); }
			set {
				if(value != ShowResources) {
					SetBoolProperty("ShowResources", true, value);
					LayoutChanged();
				}
			}
		}
		[
		Description("Specifies the first day of the week."),
		NotifyParentProperty(true),
		DefaultValue(FirstDayOfWeek.Default),
		AutoFormatDisable
		]
		public FirstDayOfWeek FirstDayOfWeek {
			get { return GetEnumProperty<FirstDayOfWeek>("FirstDayOfWeek", FirstDayOfWeek.Default); }
			set {
				if(value != FirstDayOfWeek) {
					SetEnumProperty("FirstDayOfWeek", FirstDayOfWeek.Default, value);
					LayoutChanged();
				}
			}
		}
		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);
			GanttViewSettings view = source as GanttViewSettings;
			if(view != null) {
				ViewType = view.ViewType;
				TaskTitlePosition = view.TaskTitlePosition;
				ShowResources = view.ShowResources;
				FirstDayOfWeek = view.FirstDayOfWeek;
			}
		}

		/// <summary>
		/// Enums are sent as integers, and firstDayOfWeek is resolved to a concrete day first. The
		/// border, alternate-row and task-selection flags are constants that no property controls.
		/// </summary>
		protected internal virtual object GetClientInfo() {
			Hashtable result = new Hashtable();
			result["viewType"] = (int)ViewType;
			result["taskTitlePosition"] = (int)TaskTitlePosition;
			result["showResources"] = ShowResources;
			result["firstDayOfWeek"] = (int)GetFirstDayOfWeek();
			result["areHorizontalBordersEnabled"] = true;
			result["areVerticalBordersEnabled"] = false;
			result["areAlternateRowsEnabled"] = false;
			result["allowSelectTask"] = true;
			return result;
		}
		/// <summary>
		/// Reads only viewType, taskTitlePosition and showResources, and a missing key leaves its
		/// property unchanged. Each value is unboxed directly, so it must hold the matching type.
		/// </summary>
		protected internal void LoadFromState(Hashtable state) {
			if(state == null) return;
			if(state.ContainsKey("viewType"))
				ViewType = (GanttViewType)state["viewType"];
			if(state.ContainsKey("taskTitlePosition"))
				TaskTitlePosition = (GanttTaskTitlePosition)state["taskTitlePosition"];
			if(state.ContainsKey("showResources"))
				ShowResources = (bool)state["showResources"];
		}

		/// <summary>
		/// WebControls.FirstDayOfWeek numbers days like System.DayOfWeek from Sunday at 0, so
		/// Monday (1) maps straight to DayOfWeek.Monday. Default falls back to the current
		/// culture's first day.
		/// </summary>
		System.DayOfWeek GetFirstDayOfWeek() {
			if(FirstDayOfWeek != FirstDayOfWeek.Default)
				return (System.DayOfWeek)FirstDayOfWeek;
			return CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
		}
	}
}
