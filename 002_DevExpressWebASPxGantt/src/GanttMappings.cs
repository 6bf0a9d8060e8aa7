/*
 * Maps each of the Gantt's four kinds of data object (tasks, dependencies, resources and resource
 * assignments) to the names of the data fields that hold their values. GanttMappings owns one
 * mapping object per kind and indexes them by GanttDataObjectType. Each mapping object exposes its
 * field names as string properties with defaults, and it also keeps a dictionary from field key to
 * name that is built from those properties. ToClient turns this into nested integer-keyed
 * dictionaries, and LoadFromClient reads the same shape back into the per-kind dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GanttMappings :  PropertiesBase {
		/// <summary>
		/// The four children are created before CreateMap runs, because the map stores references
		/// to them and would otherwise hold nulls.
		/// </summary>
		public GanttMappings(ASPxGantt gantt) : base(gantt) {
			Task = new GanttTaskMappingInfo(gantt);
			Dependency = new GanttTaskDependencyMappingInfo(gantt);
			Resource = new GanttTaskResourceMappingInfo(gantt);
			ResourceAssignment = new GanttTaskResourceAssignmentMappingInfo(gantt);
			CreateMap();
		}
		protected ASPxGantt Gantt {
			get { return Owner as ASPxGantt; }
		}
		/// <summary>
		/// InnerProperty persistence writes the child as a nested element in page markup. Content
		/// serialization makes the designer save its members rather than replace the object. The
		/// same holds for the next three properties.
		/// </summary>
		[
		Description(""),
		NotifyParentProperty(true),
		DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public GanttTaskMappingInfo Task { get; private set; }
		[
		Description(""),
		NotifyParentProperty(true),
		DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public GanttTaskDependencyMappingInfo Dependency { get; private set; }
		[
		Description(""),
		NotifyParentProperty(true),
		DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public GanttTaskResourceMappingInfo Resource { get; private set; }
		[
		Description(""),
		NotifyParentProperty(true),
		DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public GanttTaskResourceAssignmentMappingInfo ResourceAssignment { get; private set; }

		/// <summary>
		/// Copies the base state, then copies each child through its own Assign. A source of
		/// another type copies only the base part.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttMappings mappings = source as GanttMappings;
			if(mappings == null) return;
			Task.Assign(mappings.Task);
			Dependency.Assign(mappings.Dependency);
			Resource.Assign(mappings.Resource);
			ResourceAssignment.Assign(mappings.ResourceAssignment);
		}
		/// <summary>
		/// Merges the four children into the base list so their view state is tracked, saved and
		/// loaded together with this object.
		/// </summary>
		protected override IStateManager[] GetStateManagedObjects() {
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] {
				Task, Dependency, Resource, ResourceAssignment });
		}
		/// <summary>
		/// False whenever the owner is not an ASPxGantt.
		/// </summary>
		protected internal bool DesignMode { get { return Gantt != null && Gantt.DesignMode; } }
		/// <summary>
		/// Only the four types added by CreateMap are present, so any other value makes the
		/// dictionary throw KeyNotFoundException.
		/// </summary>
		protected internal GanttMappingInfoBase this[DevExpress.Web.ASPxGantt.Internal.GanttDataObjectType type] { get { return Map[type]; } }
		protected Dictionary<DevExpress.Web.ASPxGantt.Internal.GanttDataObjectType, GanttMappingInfoBase> Map { get; set; }
		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each type appears exactly once.
		/// </summary>
		void CreateMap() {
			Map = new Dictionary<DevExpress.Web.ASPxGantt.Internal.GanttDataObjectType, GanttMappingInfoBase>();
			Map.Add(Internal.GanttDataObjectType.Task, Task);
			Map.Add(Internal.GanttDataObjectType.Dependency, Dependency);
			Map.Add(Internal.GanttDataObjectType.Resource, Resource);
			Map.Add(Internal.GanttDataObjectType.ResourceAssignment, ResourceAssignment);
		}
		/// <summary>
		/// Produces a dictionary from the integer value of each object type to that mapping's
		/// CreateClientItem result, which is itself a dictionary from integer field key to field
		/// name.
		/// </summary>
		protected internal object ToClient() {
			return Map.ToDictionary(m => (int)m.Key, m => m.Value.CreateClientItem());
		}
		/// <summary>
		/// Expects a Hashtable shaped like ToClient's output and ignores anything else. Keys may be
		/// any value Convert.ToInt32 accepts, such as the string "1", which is then cast to
		/// GanttDataObjectType. A number with no entry in Map makes the lookup throw.
		/// </summary>
		protected internal void LoadFromClient(object data) {
			Hashtable source = data as Hashtable;
			if(source == null) return;
			foreach(DictionaryEntry entry in source.OfType<DictionaryEntry>()) {
				DevExpress.Web.ASPxGantt.Internal.GanttDataObjectType key = (DevExpress.Web.ASPxGantt.Internal.GanttDataObjectType)Convert.ToInt32(entry.Key);
				Map[key].LoadFromClientData(entry.Value);
			}
		}
	}
	#region Settings

	/// <summary>
	/// Base for the per-kind mappings. A subclass supplies its field-key type through GetFieldKey
	/// and its key-to-name pairs through PopulateFields. This class keeps the Key name that all
	/// four kinds share.
	/// </summary>
	public abstract class GanttMappingInfoBase : PropertiesBase {
		const string DefaultKey = "ID";
		IDictionary<object, string> fieldMappings;
		/// <summary>
		/// Called once, on first access to FieldMappings, to fill an empty dictionary with one
		/// entry per field. A duplicate key would make Add throw.
		/// </summary>
		protected internal abstract void PopulateFields(IDictionary<object, string> fields);
		/// <summary>
		/// Normalizes a key to the subclass's field enum, so dictionary lookups match whether the
		/// caller passes the enum or a number.
		/// </summary>
		protected internal abstract object GetFieldKey(object key);

		public GanttMappingInfoBase(ASPxGantt gantt) : base(gantt) { }

		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultKey)
		]
		public string Key {
			get { return GetStringProperty("Key", DefaultKey); }
			set {
				// Changed is raised only when the value actually differs, so assigning the same
				// name does nothing.
				if(value != Key) {
					SetStringProperty("Key", DefaultKey, value);
					Changed();
				}
			}
		}
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttMappingInfoBase mapping = source as GanttMappingInfoBase;
			if(mapping != null)
				Key = mapping.Key;
		}

		protected internal IEnumerable<string> GetMappingNames() {
			return FieldMappings.Values;
		}
		/// <summary>
		/// Built from the property values read at first access. Setting a property later leaves the
		/// dictionary as it was. LoadFromClientData writes into the dictionary without touching the
		/// properties, so GetFieldName and CreateClientItem report the dictionary's contents.
		/// </summary>
		protected IDictionary<object, string> FieldMappings {
			get {
				if(fieldMappings == null) {
					fieldMappings = new Dictionary<object, string>();
					PopulateFields(fieldMappings);
				}
				return fieldMappings;
			}
		}
		/// <summary>
		/// Normalizes prop through GetFieldKey before the lookup. A key with no entry throws
		/// KeyNotFoundException, and a value that is neither the subclass's enum nor convertible to
		/// an int fails in the conversion.
		/// </summary>
		protected internal string GetFieldName(object prop) {
			return FieldMappings[GetFieldKey(prop)];
		}

		/// <summary>
		/// Converts each enum key to its integer value; for example, the field whose enum value is
		/// 2 becomes key 2, mapped to its current field name.
		/// </summary>
		protected internal object CreateClientItem() {
			return FieldMappings.ToDictionary(m => Convert.ToInt32(m.Key), m => m.Value);
		}
		/// <summary>
		/// Overwrites or adds entries one at a time, so fields absent from the data keep their
		/// names. Each value is cast to string, so a null value is stored as null.
		/// </summary>
		protected internal void LoadFromClientData(object data) {
			Hashtable source = data as Hashtable;
			if(source != null) {
				foreach(DictionaryEntry entry in source.OfType<DictionaryEntry>())
					FieldMappings[GetFieldKey(entry.Key)] = (string)entry.Value;
			}
		}

		/// <summary>
		/// By default every field is required, and subclasses opt fields out by name.
		/// </summary>
		protected internal virtual bool isFieldRequired(string fieldName) { return true; }
	}
	/// <summary>
	/// Task fields: the shared Key plus parent key, title, start, end, progress and color, each a
	/// field name with a fixed default.
	/// </summary>
	public class GanttTaskMappingInfo : GanttMappingInfoBase {
		const string DefaultParentKey = "ParentID";
		const string DefaultTitle = "Title";
		const string DefaultStart = "Start";
		const string DefaultEnd = "End";
		const string DefaultProgressName = "Progress";
		const string DefaultColor = "Color";
		public GanttTaskMappingInfo(ASPxGantt gantt) : base(gantt) { }

		[
		Description(""), 
		NotifyParentProperty(true),
		DefaultValue(DefaultParentKey)
		]
		public string ParentKey {
			get { return GetStringProperty("ParentKey", DefaultParentKey); }
			set {
				if(value != ParentKey) {
					SetStringProperty("ParentKey", DefaultParentKey, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultTitle)
		]
		public string Title {
			get { return GetStringProperty("Title", DefaultTitle); }
			set {
				if(value != Title) {
					SetStringProperty("Title", DefaultTitle, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultStart)
		]
		public string Start {
			get { return GetStringProperty("Start", DefaultStart); }
			set {
				if(value != Start) {
					SetStringProperty("Start", DefaultStart, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultEnd)
		]
		public string End {
			get { return GetStringProperty("End", DefaultEnd); }
			set {
				if(value != End) {
					SetStringProperty("End", DefaultEnd, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultProgressName)
		]
		public string Progress {
			get { return GetStringProperty("Progress", DefaultProgressName); }
			set {
				if(value != Progress) {
					SetStringProperty("Progress", DefaultProgressName, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultColor),
		]
		public string Color {
			get { return GetStringProperty("Color", DefaultColor); }
			set {
				if(value != Color) {
					SetStringProperty("Color", DefaultColor, value);
					Changed();
				}
			}
		}
		/// <summary>
		/// Copies every task field through its setter, so Changed fires for each one that differs.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttTaskMappingInfo mapping = source as GanttTaskMappingInfo;
			if(mapping != null) {
				ParentKey = mapping.ParentKey;
				Title = mapping.Title;
				Start = mapping.Start;
				End = mapping.End;
				Progress = mapping.Progress;
				Color = mapping.Color;
			}
		}

		/// <summary>
		/// Adds seven entries keyed by GanttTaskField, using the property values current at the
		/// time of the call.
		/// </summary>
		protected internal override void PopulateFields(IDictionary<object, string> fields) {
			fields.Add(Internal.GanttTaskField.Key, Key);
			fields.Add(Internal.GanttTaskField.ParentKey, ParentKey);
			fields.Add(Internal.GanttTaskField.Title, Title);
			fields.Add(Internal.GanttTaskField.Start, Start);
			fields.Add(Internal.GanttTaskField.End, End);
			fields.Add(Internal.GanttTaskField.Progress, Progress);
			fields.Add(Internal.GanttTaskField.Color, Color);
		}

		/// <summary>
		/// An enum key passes through unchanged. Anything else goes through Convert.ToInt32 and a
		/// cast, so the string "3" becomes the GanttTaskField whose value is 3.
		/// </summary>
		protected internal override object GetFieldKey(object key) { return (key is Internal.GanttTaskField) ? key : (Internal.GanttTaskField)Convert.ToInt32(key); }

		/// <summary>
		/// Compares against the current Color field name. If Color is set to "Shade", then a field
		/// named "Shade" is the one treated as optional.
		/// </summary>
		protected internal override bool isFieldRequired(string fieldName) { return fieldName != Color; }
	}
	/// <summary>
	/// Dependency fields: the shared Key as ID, plus the predecessor, successor and dependency type
	/// names. Without an isFieldRequired override, every one of them is required.
	/// </summary>
	public class GanttTaskDependencyMappingInfo : GanttMappingInfoBase {
		const string DefaultDependencyPredecessorKey = "PredecessorID";
		const string DefaultDependencySuccessorKey = "SuccessorID";
		const string DefaultDependencyType = "DependencyType";

		public GanttTaskDependencyMappingInfo(ASPxGantt gantt) : base(gantt) { }

		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultDependencyPredecessorKey)
		]
		public string PredecessorKey {
			get { return GetStringProperty("PredecessorKey", DefaultDependencyPredecessorKey); }
			set {
				if(value != PredecessorKey) {
					SetStringProperty("PredecessorKey", DefaultDependencyPredecessorKey, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultDependencySuccessorKey)
		]
		public string SuccessorKey {
			get { return GetStringProperty("SuccessorKey", DefaultDependencySuccessorKey); }
			set {
				if(value != SuccessorKey) {
					SetStringProperty("SuccessorKey", DefaultDependencySuccessorKey, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultDependencyType)
		]
		public string DependencyType {
			get { return GetStringProperty("DependencyType", DefaultDependencyType); }
			set {
				if(value != DependencyType) {
					SetStringProperty("DependencyType", DefaultDependencyType, value);
					Changed();
				}
			}
		}
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttTaskDependencyMappingInfo mapping = source as GanttTaskDependencyMappingInfo;
			if(mapping != null) {
				PredecessorKey = mapping.PredecessorKey;
				SuccessorKey = mapping.SuccessorKey;
				DependencyType = mapping.DependencyType;
			}
		}

		/// <summary>
		/// Entries are keyed by GanttTaskDependencyProperty, and the base Key fills the ID slot.
		/// </summary>
		protected internal override void PopulateFields(IDictionary<object, string> fields) {
			fields.Add(Internal.GanttTaskDependencyProperty.ID, Key);
			fields.Add(Internal.GanttTaskDependencyProperty.PredecessorID, PredecessorKey);
			fields.Add(Internal.GanttTaskDependencyProperty.SuccessorID, SuccessorKey);
			fields.Add(Internal.GanttTaskDependencyProperty.DependencyType, DependencyType);
		}
		protected internal override object GetFieldKey(object key) { return (key is Internal.GanttTaskDependencyProperty) ? key : (Internal.GanttTaskDependencyProperty)Convert.ToInt32(key); }
	}
	/// <summary>
	/// Resource fields: ID, name and color. As with tasks, the field matching the current Color
	/// name is the only optional one.
	/// </summary>
	public class GanttTaskResourceMappingInfo : GanttMappingInfoBase {
		const string DefaultResourceName = "Name";
		const string DefaultColor = "Color";
		public GanttTaskResourceMappingInfo(ASPxGantt gantt) : base(gantt) { }

		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultResourceName)
		]
		public string Name {
			get { return GetStringProperty("Name", DefaultResourceName); }
			set {
				if(value != Name) {
					SetStringProperty("Name", DefaultResourceName, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultColor)
		]
		public string Color {
			get { return GetStringProperty("Color", DefaultColor); }
			set {
				if(value != Color) {
					SetStringProperty("Color", DefaultColor, value);
					Changed();
				}
			}
		}

		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttTaskResourceMappingInfo mapping = source as GanttTaskResourceMappingInfo;
			if(mapping != null) {
				Name = mapping.Name;
				Color = mapping.Color;
			}
		}

		protected internal override void PopulateFields(IDictionary<object, string> fields) {
			fields.Add(Internal.GanttTaskResourceProperty.ID, Key);
			fields.Add(Internal.GanttTaskResourceProperty.Name, Name);
			fields.Add(Internal.GanttTaskResourceProperty.Color, Color);
		}
		protected internal override object GetFieldKey(object key) { return (key is Internal.GanttTaskResourceProperty) ? key : (Internal.GanttTaskResourceProperty)Convert.ToInt32(key); }
		protected internal override bool isFieldRequired(string fieldName) { return fieldName != Color; }
	}
	/// <summary>
	/// Assignment fields link a task key to a resource key, plus the shared ID. All three are
	/// required, since isFieldRequired is not overridden.
	/// </summary>
	public class GanttTaskResourceAssignmentMappingInfo : GanttMappingInfoBase {
		const string DefaultTaskKey = "TaskID";
		const string DefaultResourceKey = "ResourceID";
		public GanttTaskResourceAssignmentMappingInfo(ASPxGantt gantt) : base(gantt) { }

		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultTaskKey)
		]
		public string TaskKey {
			get { return GetStringProperty("TaskKey", DefaultTaskKey); }
			set {
				if(value != TaskKey) {
					SetStringProperty("TaskKey", DefaultTaskKey, value);
					Changed();
				}
			}
		}
		[
		Description(""),
		NotifyParentProperty(true),
		DefaultValue(DefaultResourceKey)
		]
		public string ResourceKey {
			get { return GetStringProperty("ResourceKey", DefaultResourceKey); }
			set {
				if(value != ResourceKey) {
					SetStringProperty("ResourceKey", DefaultResourceKey, value);
					Changed();
				}
			}
		}
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			GanttTaskResourceAssignmentMappingInfo mapping = source as GanttTaskResourceAssignmentMappingInfo;
			if(mapping != null) {
				TaskKey = mapping.TaskKey;
				ResourceKey = mapping.ResourceKey;
			}
		}

		/// <summary>
		/// Adds three entries keyed by GanttTaskResourceAssignmentProperty, and the base Key fills
		/// the ID slot.
		/// </summary>
		protected internal override void PopulateFields(IDictionary<object, string> fields) {
			fields.Add(Internal.GanttTaskResourceAssignmentProperty.ID, Key);
			fields.Add(Internal.GanttTaskResourceAssignmentProperty.TaskID, TaskKey);
			fields.Add(Internal.GanttTaskResourceAssignmentProperty.ResourceID, ResourceKey);
		}
		protected internal override object GetFieldKey(object key) { return (key is Internal.GanttTaskResourceAssignmentProperty) ? key : (Internal.GanttTaskResourceAssignmentProperty)Convert.ToInt32(key); }
	}
	#endregion
}
