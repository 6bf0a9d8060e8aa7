/*
 * Wraps raw data-source records as Gantt tasks, dependencies, resources and resource assignments.
 * GanttDataItem pairs one record with GanttMappings: for each requested property it looks up the
 * mapped field name for that object kind and reads the value through DataUtils.GetFieldValue. Each
 * GanttDataObject subclass receives a data item through its constructor or SetDataItem and copies
 * the values into its typed properties in InitializeByDataItem. A property with no mapped field
 * throws, while other read failures are turned into null only for task properties.
 */
using System;
using System.Data;
using System.Drawing;
using DevExpress.Web.Internal;
namespace DevExpress.Web.ASPxGantt.Internal{
	/// <summary>
	/// Base for the mapped objects; a parameterless instance starts with no data item, and all its
	/// properties keep their defaults until SetDataItem is called.
	/// </summary>
	public abstract class GanttDataObject {
		public GanttDataObject() {
		}
		protected internal GanttDataObject(GanttDataItem dataItem) {
			SetDataItem(dataItem);
		}
		protected internal GanttDataItem DataItem { get; private set; }
		/// <summary>
		/// DataItem is assigned before InitializeByDataItem runs because every override reads it.
		/// Calling this again with another item overwrites the properties, but passing null returns
		/// early and leaves the previous values in place.
		/// </summary>
		protected internal void SetDataItem(GanttDataItem dataItem) {
			DataItem = dataItem;
			InitializeByDataItem();
		}
		protected abstract void InitializeByDataItem();
	}
	public class GanttTask : GanttDataObject {
		public GanttTask() { }
		protected internal GanttTask(GanttDataItem dataItem) : base(dataItem) { }
		public object ID { get; set; }
		public object ParentID { get; set; }
		public string Title { get; set; }
		public DateTime? Start { get; set; }
		public DateTime? End { get; set; }
		public int? Progress { get; set; }
		public string Color { get; set; }
		/// <summary>
		/// Returns milliseconds from Start to End, or 0 when either is missing, so Start 09:00 and
		/// End 10:30 give 5,400,000. It is negative when End is earlier than Start.
		/// </summary>
		public double Duration { get { return End != null && Start != null ? (End - Start).Value.TotalMilliseconds : 0; } }
		protected override void InitializeByDataItem() {
			if (DataItem == null) return;
			ID = DataItem.GetTaskPropertyValue(GanttTaskField.Key);
			ParentID = DataItem.GetTaskPropertyValue(GanttTaskField.ParentKey);
			// These `as` casts give null instead of converting, so a Progress stored as a long or
			// double, or a Start stored as a string, ends up null.
			Title = DataItem.GetTaskPropertyValue(GanttTaskField.Title) as string;
			Start = DataItem.GetTaskPropertyValue(GanttTaskField.Start) as DateTime?;
			End = DataItem.GetTaskPropertyValue(GanttTaskField.End) as DateTime?;
			Progress = DataItem.GetTaskPropertyValue(GanttTaskField.Progress) as int?;
			Color = GetColor(DataItem.GetTaskPropertyValue(GanttTaskField.Color));
		}
		string GetColor(object value) {
			// A System.Drawing.Color becomes HTML text, so Color.FromArgb(255, 0, 0) gives
			// "#FF0000". A string passes through unchanged, and any other type gives null.
			return value is Color ? ColorTranslator.ToHtml((Color)value) : value as string;
		}
	}
	public class GanttDependency : GanttDataObject {
		public GanttDependency() { }
		protected internal GanttDependency(GanttDataItem dataItem) : base(dataItem) { }
		public object ID { get; set; }
		public object PredecessorID { get; set; }
		public object SuccessorID { get; set; }
		public int DependencyType { get; set; }
		protected override void InitializeByDataItem() {
			if(DataItem == null) return;
			ID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.ID);
			PredecessorID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.PredecessorID);
			SuccessorID = DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.SuccessorID);
			// Unlike the other fields, this is a direct cast, so a null or a boxed non-int value
			// throws InvalidCastException or NullReferenceException.
			DependencyType = (int)DataItem.GetTaskDependencyPropertyValue(GanttTaskDependencyProperty.DependencyType);
		}
	}
	public class GanttResource : GanttDataObject {
		public GanttResource() { }
		protected internal GanttResource(GanttDataItem dataItem) : base(dataItem) { }
		public object ID { get; set; }
		public string Text { get; set; }
		public string Color { get; set; }
		protected override void InitializeByDataItem() {
			if (DataItem == null) return;
			ID = DataItem.GetTaskResourcePropertyValue(GanttTaskResourceProperty.ID);
			Text = DataItem.GetTaskResourcePropertyValue(GanttTaskResourceProperty.Name) as string;
			// Only string colors are accepted here; a System.Drawing.Color value becomes null,
			// unlike in GanttTask.
			Color = DataItem.GetTaskResourcePropertyValue(GanttTaskResourceProperty.Color) as string;
		}
	}
	public class GanttResourceAssignment : GanttDataObject {
		public GanttResourceAssignment() { }
		protected internal GanttResourceAssignment(GanttDataItem dataItem) : base(dataItem) { }
		public object ID { get; set; }
		public object TaskID { get; set; }
		public object ResourceID { get; set; }
		protected override void InitializeByDataItem() {
			if (DataItem == null) return;
			ID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.ID);
			TaskID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.TaskID);
			ResourceID = DataItem.GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty.ResourceID);
		}
	}
	public class GanttDataItem {
		/// <summary>
		/// {0} receives the object kind ("Task", "Dependency" and so on) and {1} receives the enum
		/// property name.
		/// </summary>
		const string PropertyIsNotFound = "A field specified by the {0} mapping for the {1} property is not found in the underlying data source. Make sure the field name is spelled correctly. Pay attention to a character case.";
		public GanttDataItem(GanttMappings mappings, object item) {
			Mappings = mappings;
			Item = item;
		}
		public object Item { get; private set; }
		protected GanttMappings Mappings { get; private set; }
		/// <summary>
		/// The mappings' DesignMode flag is passed to DataUtils.GetFieldValue together with whether
		/// the field is required.
		/// </summary>
		protected internal object GetValue(string fieldName, bool isFieldRequired) {
			return DataUtils.GetFieldValue(Item, fieldName, isFieldRequired, Mappings.DesignMode, null);
		}
		/// <summary>
		/// An unmapped property throws before any read. Any exception thrown while reading the
		/// mapped field is swallowed and yields null.
		/// </summary>
		public virtual object GetTaskPropertyValue(GanttTaskField propertyType) {
			string fieldName = Mappings.Task.GetFieldName(propertyType);
			if(string.IsNullOrEmpty(fieldName)) throw new Exception(string.Format(PropertyIsNotFound, "Task", propertyType));
			try {
				return GetValue(fieldName, Mappings.Task.isFieldRequired(fieldName));
			} catch {
				return null;
			}
		}
		/// <summary>
		/// This has no try/catch, so read failures reach the caller, as they do for resources and
		/// assignments.
		/// </summary>
		public virtual object GetTaskDependencyPropertyValue(GanttTaskDependencyProperty propertyType) {
			string fieldName = Mappings.Dependency.GetFieldName(propertyType);
			if(string.IsNullOrEmpty(fieldName)) throw new Exception(string.Format(PropertyIsNotFound, "Dependency", propertyType));
			return GetValue(fieldName, Mappings.Dependency.isFieldRequired(fieldName));
		}
		public virtual object GetTaskResourcePropertyValue(GanttTaskResourceProperty propertyType) {
			string fieldName = Mappings.Resource.GetFieldName(propertyType);
			if(string.IsNullOrEmpty(fieldName)) throw new Exception(string.Format(PropertyIsNotFound, "Resource", propertyType));
			return GetValue(fieldName, Mappings.Resource.isFieldRequired(fieldName));
		}
		public virtual object GetTaskResourceAssignmentPropertyValue(GanttTaskResourceAssignmentProperty propertyType) {
			string fieldName = Mappings.ResourceAssignment.GetFieldName(propertyType);
			if(string.IsNullOrEmpty(fieldName)) throw new Exception(string.Format(PropertyIsNotFound, "ResourceAssignment", propertyType));
			return GetValue(fieldName, Mappings.ResourceAssignment.isFieldRequired(fieldName));
		}
	}
}
