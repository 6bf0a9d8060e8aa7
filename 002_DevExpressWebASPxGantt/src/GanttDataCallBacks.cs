/*
 * Holds the changes of one batch update in separate lists of inserted, updated and deleted tasks,
 * dependencies, resources and resource assignments. Updates are listed only for tasks and
 * resources. Internal code fills the mutable lists, and public members expose them only as
 * read-only wrappers. Insert entries add a Key to the base insert values. The inserted-event
 * arguments add a KeyValue next to the affected-record count and exception.
 */
namespace DevExpress.Web.ASPxGantt {
	using DevExpress.Web.Data;
	using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
	
	public class GanttDataUpdateEventArgs : EventArgs{
		/// <summary>
		/// Each list starts empty when the object is built, and its setter is private, so the list
		/// object stays the same for the object's life. Callers add entries to it instead of
		/// replacing it.
		/// </summary>
		protected internal List<GanttDataInsertValues> InsertTaskValuesInternal { get; private set; } = new List<GanttDataInsertValues>();
		protected internal List<GanttDataInsertValues> InsertDependencyValuesInternal { get; private set; } = new List<GanttDataInsertValues>();
		protected internal List<GanttDataInsertValues> InsertResourceValuesInternal { get; private set; } = new List<GanttDataInsertValues>();
		protected internal List<GanttDataInsertValues> InsertResourceAssignmentValuesInternal { get; private set; } = new List<GanttDataInsertValues>();

		protected internal List<ASPxDataUpdateValues> UpdateTaskValuesInternal { get; private set; } = new List<ASPxDataUpdateValues>();
		protected internal List<ASPxDataUpdateValues> UpdateResourceValuesInternal { get; private set; } = new List<ASPxDataUpdateValues>();

		protected internal List<ASPxDataDeleteValues> DeleteTaskValuesInternal { get; private set; } = new List<ASPxDataDeleteValues>();
		protected internal List<ASPxDataDeleteValues> DeleteDependencyValuesInternal { get; private set; } = new List<ASPxDataDeleteValues>();
		protected internal List<ASPxDataDeleteValues> DeleteResourceValuesInternal { get; private set; } = new List<ASPxDataDeleteValues>();
        protected internal List<ASPxDataDeleteValues> DeleteResourceAssignmentValuesInternal { get; private set; } = new List<ASPxDataDeleteValues>();


        /// <summary>
        /// AsReadOnly wraps the same list without copying it, so entries added later through the
        /// internal list also show in a wrapper already handed out. Each get creates a new wrapper.
        /// </summary>
        public ReadOnlyCollection<GanttDataInsertValues> InsertTaskValues { get { return InsertTaskValuesInternal.AsReadOnly(); } }
		public ReadOnlyCollection<GanttDataInsertValues> InsertDependencyValues { get { return InsertDependencyValuesInternal.AsReadOnly(); } }
		public ReadOnlyCollection<GanttDataInsertValues> InsertResourceValues { get { return InsertResourceValuesInternal.AsReadOnly(); } }
		public ReadOnlyCollection<GanttDataInsertValues> InsertResourceAssignmentValues { get { return InsertResourceAssignmentValuesInternal.AsReadOnly(); } }

		public ReadOnlyCollection<ASPxDataUpdateValues> UpdateTaskValues { get { return UpdateTaskValuesInternal.AsReadOnly(); } }
        public ReadOnlyCollection<ASPxDataUpdateValues> UpdateResourceValues { get { return UpdateResourceValuesInternal.AsReadOnly(); } }

        public ReadOnlyCollection<ASPxDataDeleteValues> DeleteTaskValues { get { return DeleteTaskValuesInternal.AsReadOnly(); } }
        public ReadOnlyCollection<ASPxDataDeleteValues> DeleteDependencyValues { get { return DeleteDependencyValuesInternal.AsReadOnly(); } }
        public ReadOnlyCollection<ASPxDataDeleteValues> DeleteResourceValues { get { return DeleteResourceValuesInternal.AsReadOnly(); } }
        public ReadOnlyCollection<ASPxDataDeleteValues> DeleteResourceAssignmentValues { get { return DeleteResourceAssignmentValuesInternal.AsReadOnly(); } }

        public GanttDataUpdateEventArgs() { }
        /// <summary>
        /// Defaults to false, and this class only stores it.
        /// </summary>
        public bool Handled { get; set; }
    }

	/// <summary>
	/// Extends the inherited insert values with a Key object, so each insert entry carries a key
	/// along with its field values.
	/// </summary>
	public class GanttDataInsertValues : ASPxDataInsertValues {
		public GanttDataInsertValues() { }
		[DevExpress.Utils.Design.DXDescription("#ASPxGlobalization_WebForms_dxm_ASPxDataInsertValues_Value")]
		public object Key { get; set; }
	}

	public class GanttItemInsertedEventArgs : ASPxDataInsertedEventArgs{
		/// <summary>
		/// Both constructors forward to the base; the second one also passes the values dictionary.
		/// </summary>
		public GanttItemInsertedEventArgs(int affectedRecords, Exception exception): base(affectedRecords, exception) { }
		public GanttItemInsertedEventArgs(int affectedRecords, Exception exception, OrderedDictionary values): base(affectedRecords, exception, values) { }
		/// <summary>
		/// Neither constructor sets this, so it stays null until it is assigned after construction.
		/// </summary>
		public object KeyValue { get; set; }
	}
}
