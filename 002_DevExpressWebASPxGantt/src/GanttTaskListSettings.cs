/*
 * Keeps the task list options of a Gantt control: columns, width, minimum column width and
 * sorting. Scalar values live in the base class's property store. Columns is a separate collection
 * created in the constructor and added to the state-managed objects so its state is tracked with
 * the settings. Assign copies the scalars through their setters and then the columns.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

namespace DevExpress.Web.ASPxGantt {
	public class GanttTaskListSettings : GanttSettingsBase {
		public GanttTaskListSettings(ASPxGantt gantt) : base(gantt) {
			Columns = new GanttColumnCollection(Gantt);
		}

		[Description(""), Category("Data"),
		MergableProperty(false), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		DefaultValue(null), AutoFormatDisable, TypeConverter(typeof(DevExpress.Utils.Design.UniversalCollectionTypeConverter))]
		public GanttColumnCollection Columns { get; private set; }

		[Description(""),
		Category("Layout"), DefaultValue(typeof(Unit), ""),
		NotifyParentProperty(true), AutoFormatEnable]
		public Unit Width {
			get { return GetUnitProperty("Width", Unit.Empty); }
			set {
				// Returns early on an unchanged value, and on a real change calls Changed rather
				// than LayoutChanged as the other setters do.
				if(value == Width) return;
				SetUnitProperty("Width", Unit.Empty, value);
				Changed();
			}
		}

		[Description(""), Category("Appearance"), DefaultValue(0), AutoFormatDisable, NotifyParentProperty(true)]
		public int ColumnMinWidth {
			get { return GetIntProperty("ColumnMinWidth", 0); }
			// Negative input is clamped to 0, so -5 is stored as 0. This setter raises no change
			// notification.
			set { SetIntProperty("ColumnMinWidth", 0, Math.Max(0, value)); }
		}

		[Description(""), NotifyParentProperty(true), DefaultValue(true)]
		public bool AllowSort {
			get { return GetBoolProperty("AllowSort", true); }
			set {
				if(value != AllowSort) {
					SetBoolProperty("AllowSort", true, value);
					LayoutChanged();
				}
			}
		}

		protected override IStateManager[] GetStateManagedObjects() {
			List<IStateManager> list = new List<IStateManager>(base.GetStateManagedObjects());
			list.Add(Columns);
			return list.ToArray();
		}

		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);

			GanttTaskListSettings taskListSettings = source as GanttTaskListSettings;
			if(taskListSettings != null) {
				Width = taskListSettings.Width;
				ColumnMinWidth = taskListSettings.ColumnMinWidth;
				AllowSort = taskListSettings.AllowSort;
				Columns.Assign(taskListSettings.Columns);
			}
		}
	}
}
