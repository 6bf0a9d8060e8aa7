/*
 * Turns a batch of Gantt edits posted by the client into data-source operations and reports the
 * outcome back to the client. LoadClientChangedData parses the posted hashtable into a request.
 * UpdateClientDataChanges then fills one shared event-args object with update, insert and delete
 * values for tasks, dependencies, resources and resource assignments, and raises the gantt's
 * data-update event. Unless a handler marks that event handled, it pushes each change through the
 * matching DataSourceView in update, insert, delete order. Each data-source callback raises the
 * gantt's per-type event and records success or error in a shared ApplyChangesResult, which
 * GetUpdateClientDataChangesResult serializes for the client.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Helpers;
using DevExpress.Data.Internal;
using DevExpress.Web;
using DevExpress.Web.Data;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
	/// <summary>
	/// DataUpdateArgs and ApplyResult are created once per helper, and the code here only adds to
	/// them and never clears them, so one instance serves one apply request; a second
	/// UpdateClientDataChanges call would append to the same lists.
	/// </summary>
	public class GanttDataUpdateHelper {
		public GanttDataUpdateHelper(ASPxGantt gantt) {
			Gantt = gantt;
			ClientModelHelper = new GanttClientModelHelper(this);
			DataUpdateArgs = new GanttDataUpdateEventArgs();
			// The result object comes from a virtual factory, so a subclass can supply its own
			// ApplyChangesResult type before any change is recorded.
			ApplyResult = CreateApplyResut();
		}
		#region Properties
		public ASPxGantt Gantt { get; private set; }
		public ApplyChangesResult ApplyResult { get; private set; }
		/// <summary>
		/// Stays null until LoadClientChangedData runs; UpdateClientDataChanges, InsertData and the
		/// success registration all dereference it, so that call must come first.
		/// </summary>
		protected internal GanttApplyChangesRequest ApplyRequest { get; set; }
		public GanttMappings Mappings { get { return Gantt.Mappings; } }
		protected GanttClientModelHelper ClientModelHelper { get; set; }
		protected List<GanttTask> Tasks { get { return Gantt.Tasks; } }
		protected List<GanttDependency> Dependencies { get { return Gantt.Dependencies; } }
		protected List<GanttResource> Resources { get { return Gantt.Resources; } }
		protected List<GanttResourceAssignment> ResourceAssignments { get { return Gantt.ResourceAssignments; } }
		protected GanttDataUpdateEventArgs DataUpdateArgs { get; private set; }
		#endregion Properties
		protected virtual ApplyChangesResult CreateApplyResut() {
			return new ApplyChangesResult();
		}
		protected bool HasSorting { get { return Gantt.TaskIdOrder != null; } }
		public IDictionary CreateClientModelInfo() {
			// The gantt prepares its data before the model is read; tasks go through
			// GetSortedTasks, while dependencies, resources and assignments are passed in list
			// order.
			Gantt.PrepareDataForCiient();
			return ClientModelHelper.GetClientModelInfo(GetSortedTasks(), Dependencies, Resources, ResourceAssignments);
		}
		public object GetTasksClientInfo() {
			return ClientModelHelper.CreateTasksClientModel(GetSortedTasks());
		}
		/// <summary>
		/// With no TaskIdOrder, the loaded list is returned as is. Otherwise tasks are emitted in
		/// that order: for tasks with IDs 1, 2, 3 and order [3, 1], the result is task 3 then task
		/// 1, and task 2 is left out. Duplicate task IDs make ToDictionary throw. An ordered id
		/// with no task throws only when the lazy sequence is enumerated.
		/// </summary>
		private IEnumerable<GanttTask> GetSortedTasks() {
			if(!HasSorting)
				return Tasks;
			IEnumerable<object> sorting = Gantt.TaskIdOrder;
			Dictionary<object, GanttTask> dict = Tasks.ToDictionary(t => t.ID, t => t);
			return sorting.Select(k => dict[k]);
		}
		public void LoadClientChangedData(Hashtable data) {
			ApplyRequest = new GanttApplyChangesRequest(Mappings, data);
		}
		/// <summary>
		/// Only exceptions raised after the args are populated are caught. Any such exception, from
		/// a handler or a data-source call, becomes a single global error; changes applied before
		/// it stay applied, and the remaining steps are skipped.
		/// </summary>
		public virtual void UpdateClientDataChanges() {
			PopulateDataUpdateArgs(ApplyRequest);
			ApplyResult.ItemType = ApplyRequest.ItemType;
			try {
				// When a GanttDataUpdate handler sets Handled, every listed change is reported as
				// successful and no data-source view is called.
				if(GanttDataUpdate())
					return;
				DoUpdate();
				DoInsert();
				DoDelete();
			}
			catch(Exception ex) {
				ApplyResult.RegisterGlobalError(ex.Message + " Please refresh page!");
			}
		}
		public object GetUpdateClientDataChangesResult() {
			return ApplyResult.ToClient();
		}
		/// <summary>
		/// Reports whether ApplyResult recorded task changes in any of its inserted, updated or
		/// deleted groups.
		/// </summary>
		public bool TaskDataUpdated() {
			var type = GanttDataObjectType.Task;
			return ApplyResult.Inserted.HasChanges(type) || ApplyResult.Updated.HasChanges(type) || ApplyResult.Deleted.HasChanges(type);
		}
		public IEnumerable<object> GetInsertedTaskKeys() {
			return ApplyResult.Inserted.GetInsertedKeys(GanttDataObjectType.Task);
		}
		/// <summary>
		/// Update values are collected only for tasks and resources, so dependency and assignment
		/// edits reach the server only as inserts or deletes.
		/// </summary>
		protected void PopulateDataUpdateArgs(GanttApplyChangesRequest request) {
			PopulateClientUpdatedChanges(DataUpdateArgs.UpdateTaskValuesInternal, request, GanttDataObjectType.Task);
			PopulateClientUpdatedChanges(DataUpdateArgs.UpdateResourceValuesInternal, request, GanttDataObjectType.Resource);
			PopulateClientInsertedChanges(DataUpdateArgs.InsertTaskValuesInternal, request, GanttDataObjectType.Task);
			PopulateClientInsertedChanges(DataUpdateArgs.InsertDependencyValuesInternal, request, GanttDataObjectType.Dependency);
			PopulateClientInsertedChanges(DataUpdateArgs.InsertResourceValuesInternal, request, GanttDataObjectType.Resource);
			PopulateClientInsertedChanges(DataUpdateArgs.InsertResourceAssignmentValuesInternal, request, GanttDataObjectType.ResourceAssignment);
			PopulateClientDeletedChanges(DataUpdateArgs.DeleteTaskValuesInternal, request, GanttDataObjectType.Task);
			PopulateClientDeletedChanges(DataUpdateArgs.DeleteDependencyValuesInternal, request, GanttDataObjectType.Dependency);
			PopulateClientDeletedChanges(DataUpdateArgs.DeleteResourceValuesInternal, request, GanttDataObjectType.Resource);
			PopulateClientDeletedChanges(DataUpdateArgs.DeleteResourceAssignmentValuesInternal, request, GanttDataObjectType.ResourceAssignment);
		}
		protected internal void PopulateClientUpdatedChanges(List<ASPxDataUpdateValues> serverValues, GanttApplyChangesRequest request, GanttDataObjectType type) {
			// Updated maps each client key to the field values the client changed; null means no
			// updates of this type.
			var updated = request[type].Updated;
			if(updated != null) {
				foreach(var item in updated) {
					serverValues.Add(CreateDataUpdateValues(item.Key, item.Value, type));
				}
			}
		}
		protected internal void PopulateClientInsertedChanges(List<GanttDataInsertValues> serverValues, GanttApplyChangesRequest request, GanttDataObjectType type) {
			// Inserted is enumerated here and again by its Keys in InsertData and in the success
			// registration; the i-th insert value is later paired with the i-th key, so both
			// enumerations must yield the same order.
			var inserted = request[type].Inserted;
			if(inserted != null) {
				foreach(var item in inserted) {
					serverValues.Add(CreateDataInsertValues(item.Key, item.Value, type));
				}
			}
		}
		protected internal void PopulateClientDeletedChanges(List<ASPxDataDeleteValues> serverValues, GanttApplyChangesRequest request, GanttDataObjectType type) {
			// Deleted holds only keys; the values sent to the data source come from the currently
			// loaded object.
			var deleted = request[type].Deleted;
			if(deleted != null) {
				foreach(var key in deleted) {
					serverValues.Add(CreateDataDeleteValues(key, type));
				}
			}
		}
		protected bool GanttDataUpdate() {
			bool handled = false;
			Gantt.RaiseGanttDataUpdate(DataUpdateArgs);
			if(DataUpdateArgs.Handled)
				PopulateSuccessInfoAfterGanttDataUpdate();
			handled = DataUpdateArgs.Handled;
			return handled;
		}
		/// <summary>
		/// Assumes every listed change succeeded. Updates and deletes are registered by their key
		/// values. Inserts pair the request's client keys with the Key of each insert value,
		/// position by position, so the client learns which server key replaced each of its
		/// temporary keys.
		/// </summary>
		private void PopulateSuccessInfoAfterGanttDataUpdate() {
			DataUpdateArgs.UpdateTaskValuesInternal.ForEach((v) => ApplyResult.RegisterUpdate(v.Keys.Values, GanttDataObjectType.Task));
			DataUpdateArgs.UpdateResourceValuesInternal.ForEach((v) => ApplyResult.RegisterUpdate(v.Keys.Values, GanttDataObjectType.Resource));
			DataUpdateArgs.DeleteTaskValuesInternal.ForEach((v) => ApplyResult.RegisterDelete(v.Keys.Values, GanttDataObjectType.Task));
			DataUpdateArgs.DeleteDependencyValuesInternal.ForEach((v) => ApplyResult.RegisterDelete(v.Keys.Values, GanttDataObjectType.Dependency));
			DataUpdateArgs.DeleteResourceValuesInternal.ForEach((v) => ApplyResult.RegisterDelete(v.Keys.Values, GanttDataObjectType.Resource));
			DataUpdateArgs.DeleteResourceAssignmentValuesInternal.ForEach((v) => ApplyResult.RegisterDelete(v.Keys.Values, GanttDataObjectType.ResourceAssignment));
			if(ApplyRequest[GanttDataObjectType.Task].Inserted != null)
				ApplyResult.RegisterInsert(ApplyRequest[GanttDataObjectType.Task].Inserted.Keys, DataUpdateArgs.InsertTaskValues.Select(v => v.Key), GanttDataObjectType.Task);
			if(ApplyRequest[GanttDataObjectType.Dependency].Inserted != null)
				ApplyResult.RegisterInsert(ApplyRequest[GanttDataObjectType.Dependency].Inserted.Keys, DataUpdateArgs.InsertDependencyValues.Select(v => v.Key).ToList(), GanttDataObjectType.Dependency);
			if(ApplyRequest[GanttDataObjectType.Resource].Inserted != null)
				ApplyResult.RegisterInsert(ApplyRequest[GanttDataObjectType.Resource].Inserted.Keys, DataUpdateArgs.InsertResourceValues.Select(v => v.Key).ToList(), GanttDataObjectType.Resource);
			if(ApplyRequest[GanttDataObjectType.ResourceAssignment].Inserted != null)
				ApplyResult.RegisterInsert(ApplyRequest[GanttDataObjectType.ResourceAssignment].Inserted.Keys, DataUpdateArgs.InsertResourceAssignmentValues.Select(v => v.Key).ToList(), GanttDataObjectType.ResourceAssignment);
		}
		/// <summary>
		/// Only tasks and resources have update lists; each entry becomes its own data-source
		/// Update call.
		/// </summary>
		protected void DoUpdate() {
			DataUpdateArgs.UpdateTaskValuesInternal.ForEach(v => UpdateDataCore(new ASPxDataUpdatingEventArgs(v), GanttDataObjectType.Task));
			DataUpdateArgs.UpdateResourceValuesInternal.ForEach(v => UpdateDataCore(new ASPxDataUpdatingEventArgs(v), GanttDataObjectType.Resource));
		}
		/// <summary>
		/// Inserts run after updates and before deletes, in task, dependency, resource, assignment
		/// order.
		/// </summary>
		protected void DoInsert() {
			InsertData(DataUpdateArgs.InsertTaskValuesInternal, GanttDataObjectType.Task);
			InsertData(DataUpdateArgs.InsertDependencyValuesInternal, GanttDataObjectType.Dependency);
			InsertData(DataUpdateArgs.InsertResourceValuesInternal, GanttDataObjectType.Resource);
			InsertData(DataUpdateArgs.InsertResourceAssignmentValuesInternal, GanttDataObjectType.ResourceAssignment);
		}
		protected void DoDelete() {
			DataUpdateArgs.DeleteTaskValuesInternal.ForEach(v => DeleteDataCore(new ASPxDataDeletingEventArgs(v), GanttDataObjectType.Task));
			DataUpdateArgs.DeleteDependencyValuesInternal.ForEach(v => DeleteDataCore(new ASPxDataDeletingEventArgs(v), GanttDataObjectType.Dependency));
			DataUpdateArgs.DeleteResourceValuesInternal.ForEach(v => DeleteDataCore(new ASPxDataDeletingEventArgs(v), GanttDataObjectType.Resource));
			DataUpdateArgs.DeleteResourceAssignmentValuesInternal.ForEach(v => DeleteDataCore(new ASPxDataDeletingEventArgs(v), GanttDataObjectType.ResourceAssignment));
		}
		/// <summary>
		/// Pairs the i-th client key with insertValues[i]. For client keys ["a", "b"],
		/// insertValues[0] is inserted under "a" and insertValues[1] under "b". A list shorter than
		/// the keys throws ArgumentOutOfRangeException.
		/// </summary>
		protected internal void InsertData(List<GanttDataInsertValues> insertValues, GanttDataObjectType type) {
			if(ApplyRequest[type].Inserted == null) return;
			var insertedKeys = ApplyRequest[type].Inserted.Keys.ToList();
			for(int i = 0; i < insertedKeys.Count; i++) {
				var key = insertedKeys[i];
				InsertDataCore(key, new ASPxDataInsertingEventArgs(insertValues[i]), type);
			}
		}
		/// <summary>
		/// A null source yields null, not an empty list; OfType&lt;object&gt; drops null elements,
		/// and each remaining row is wrapped with the current mappings.
		/// </summary>
		public List<GanttTask> LoadTasks(IEnumerable source) {
			if(source == null)
				return null;
			return source.OfType<object>().Select(o => new GanttTask(CreateDataItem(o))).ToList();
		}
		public List<GanttDependency> LoadDependencies(IEnumerable source) {
			if(source == null)
				return null;
			return source.OfType<object>().Select(o => new GanttDependency(CreateDataItem(o))).ToList();
		}
		public List<GanttResource> LoadResources(IEnumerable source) {
			if(source == null)
				return null;
			return source.OfType<object>().Select(o => new GanttResource(CreateDataItem(o))).ToList();
		}
		public List<GanttResourceAssignment> LoadResourceAssignments(IEnumerable source) {
			if(source == null)
				return null;
			return source.OfType<object>().Select(o => new GanttResourceAssignment(CreateDataItem(o))).ToList();
		}
		protected GanttDataItem CreateDataItem(object data) {
			return new GanttDataItem(Mappings, data);
		}
		private DataOperationDictionaries CreateDataOperationDictionaries(object key, Dictionary<string, object> changedValues, GanttDataObjectType type, DataSourceEditingMode updateMode) {
			DataOperationDictionaries ret = new DataOperationDictionaries();
			PopulateDataDictionaries(ret, key, changedValues, type, updateMode);
			return ret;
		}
		/// <summary>
		/// The key is stored under the mapped ID field name. Each field's current value is read
		/// from the loaded object; inserts have no object, so every current value is null. A
		/// client-changed field gets its converted client value as the new value. Otherwise the
		/// current value is reused, and Values always holds the current value. For example, a task
		/// update that changes only the start field sends the parsed start as the new value. A
		/// non-required field that is null and unchanged is left out of all three dictionaries.
		/// </summary>
		private void PopulateDataDictionaries(DataOperationDictionaries dictionaries, object key, Dictionary<string, object> changedValues, GanttDataObjectType type, DataSourceEditingMode updateMode) {
			bool isInsert = updateMode == DataSourceEditingMode.Insert;
			var keyFieldName = GetDataObjectKeyFieldName(type);
			dictionaries.Keys.Add(keyFieldName, key);
			var fieldNames = GetFieldNamesForDataOperation(type, updateMode);
			// An update or delete whose key matches no loaded object also gets null for every
			// current value.
			var dataObject = isInsert ? null : GetDataObject(key, type);
			foreach(var fieldName in fieldNames) {
				object value = GetDataObjectValue(dataObject, fieldName);
				// DBNull is normalized to null, so the skip test and the new/old values treat
				// database nulls and missing values alike.
				if(value == DBNull.Value) value = null;
				bool hasChanges = changedValues != null && changedValues.Keys.Contains(fieldName);
				if(value == null && !hasChanges && SkipNullValueField(type, fieldName))
					continue;
				dictionaries.NewValues[fieldName] = hasChanges ? ConvertClientChangedValue(type, fieldName, changedValues[fieldName]) : value;
				dictionaries.Values[fieldName] = value;
			}
		}
		/// <summary>
		/// Only task start and end values are converted, parsed with the invariant culture so the
		/// server's culture does not affect how the client's date text is read; other values pass
		/// through unchanged.
		/// </summary>
		private object ConvertClientChangedValue(GanttDataObjectType type, string fieldName, object value) {
			if(null != value && type == GanttDataObjectType.Task) {
				if(fieldName == Mappings.Task.Start || fieldName == Mappings.Task.End) {
					return Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			return value;
		}
		/// <summary>
		/// Dependencies and assignments never skip a null field, so every one of their fields is
		/// always sent.
		/// </summary>
		private bool SkipNullValueField(GanttDataObjectType type, string fieldName) {
			if(type == GanttDataObjectType.Task) {
				return !Mappings.Task.isFieldRequired(fieldName);
			}
			else if(type == GanttDataObjectType.Resource) {
				return !Mappings.Resource.isFieldRequired(fieldName);
			}
			return false;
		}
		/// <summary>
		/// Keys, current values (as OldValues) and new values are copied into the ASPx update
		/// container the DataSourceView expects.
		/// </summary>
		protected internal ASPxDataUpdateValues CreateDataUpdateValues(object key, Dictionary<string, object> changedValues, GanttDataObjectType type) {
			ASPxDataUpdateValues serverValues = new ASPxDataUpdateValues();
			var dictionaries = CreateDataOperationDictionaries(key, changedValues, type, DataSourceEditingMode.Update);
			foreach(DictionaryEntry item in dictionaries.Keys) {
				serverValues.Keys[item.Key] = item.Value;
			}
			foreach(DictionaryEntry item in dictionaries.Values) {
				serverValues.OldValues[item.Key] = item.Value;
			}
			foreach(DictionaryEntry item in dictionaries.NewValues) {
				serverValues.NewValues[item.Key] = item.Value;
			}
			return serverValues;
		}
		/// <summary>
		/// Only NewValues is kept for an insert; the key and current-value dictionaries are
		/// discarded, so the client's temporary key is not passed to the data source through them.
		/// </summary>
		protected internal GanttDataInsertValues CreateDataInsertValues(object key, Dictionary<string, object> changedValues, GanttDataObjectType type) {
			GanttDataInsertValues serverValues = new GanttDataInsertValues();
			var dictionaries = CreateDataOperationDictionaries(key, changedValues, type, DataSourceEditingMode.Insert);
			foreach(DictionaryEntry item in dictionaries.NewValues) {
				serverValues.NewValues[item.Key] = item.Value;
			}
			return serverValues;
		}
		protected internal ASPxDataDeleteValues CreateDataDeleteValues(object key, GanttDataObjectType type) {
			ASPxDataDeleteValues serverValues = new ASPxDataDeleteValues();
			// With no changed values, NewValues just repeats the current values; only keys and
			// current values are copied out.
			var dictionaries = CreateDataOperationDictionaries(key, null, type, DataSourceEditingMode.Delete);
			foreach(DictionaryEntry item in dictionaries.Keys) {
				serverValues.Keys[item.Key] = item.Value;
			}
			foreach(DictionaryEntry item in dictionaries.Values) {
				serverValues.Values[item.Key] = item.Value;
			}
			return serverValues;
		}
		/// <summary>
		/// Returns the first loaded object whose ID matches the key, or null if none does.
		/// </summary>
		private GanttDataObject GetDataObject(object key, GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					return Tasks.FirstOrDefault(t => AreEqual(t.ID, key));
				case GanttDataObjectType.Dependency:
					return Dependencies.FirstOrDefault(d => AreEqual(d.ID, key));
				case GanttDataObjectType.Resource:
					return Resources.FirstOrDefault(r => AreEqual(r.ID, key));
				case GanttDataObjectType.ResourceAssignment:
					return ResourceAssignments.FirstOrDefault(r => AreEqual(r.ID, key));
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// A null on either side never matches. The string fallback lets an int ID 5 match a client
		/// key sent as the string "5".
		/// </summary>
		private bool AreEqual(object value1, object value2) {
			if(value1 == null || value2 == null) return false;
			if(value1.Equals(value2)) return true;
			return value1.ToString() == value2.ToString();
		}
		/// <summary>
		/// By default a missing field throws. For tasks and resources, it throws only when the
		/// mappings mark the field as required; otherwise the read fails quietly. The value comes
		/// from the wrapped data item when there is one, else from the object itself.
		/// </summary>
		private object GetDataObjectValue(GanttDataObject source, string fieldName) {
			if(source == null)
				return null;
			bool throwOnFail = true;
			if(source is GanttTask)
				throwOnFail = Mappings.Task.isFieldRequired(fieldName);
			if(source is GanttResource)
				throwOnFail = Mappings.Resource.isFieldRequired(fieldName);
			if(source.DataItem != null)
				return source.DataItem.GetValue(fieldName, throwOnFail);
			return DataUtils.GetFieldValue(source, fieldName, throwOnFail, Mappings.DesignMode, null);
		}
		private string GetDataObjectKeyFieldName(GanttDataObjectType type) {
			return Mappings[type].GetFieldName(GanttFields.ID);
		}
		/// <summary>
		/// If the view is a SqlDataSource or ObjectDataSource view with parameters declared for
		/// this operation, those parameter names decide which fields are sent. Otherwise the mapped
		/// field names are used, plus, for tasks, the field names of the task list's data columns.
		/// </summary>
		private IEnumerable<string> GetFieldNamesForDataOperation(GanttDataObjectType type, DataSourceEditingMode mode) {
			var viewParameters = GetDataSourceParameters(GetDataSourceView(type), mode);
			if(viewParameters != null && viewParameters.Count > 0)
				return viewParameters.OfType<Parameter>().Select(p => p.Name);
			return GetDataObjectFieldNames(type);
		}
		private IEnumerable<string> GetDataObjectFieldNames(GanttDataObjectType type) {
			IEnumerable<string> fieldNames = Mappings[type].GetMappingNames();
			// Union removes names that appear both in the mappings and in the columns, so each
			// field is processed once.
			if(type == GanttDataObjectType.Task)
				fieldNames = fieldNames.Union(GetCustomFieldNames());
			return fieldNames;
		}
		private IEnumerable<string> GetCustomFieldNames() {
			return Gantt.SettingsTaskList.Columns.OfType<GanttDataColumn>().Where(c => !string.IsNullOrEmpty(c.FieldName)).Select(c => c.FieldName);
		}
		private DataSourceView GetDataSourceView(GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					return Gantt.GetTasksDataSourceView();
				case GanttDataObjectType.Dependency:
					return Gantt.GetDependenciesDataSourceView();
				case GanttDataObjectType.Resource:
					return Gantt.GetResourcesDataSourceView();
				case GanttDataObjectType.ResourceAssignment:
					return Gantt.GetResourceAssignmentsDataSourceView();
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Views of other types return null, and the caller then uses the mapped field names; an
		/// unexpected editing mode throws.
		/// </summary>
		protected internal ParameterCollection GetDataSourceParameters(DataSourceView view, DataSourceEditingMode mode) {
			SqlDataSourceView sqlView = view as SqlDataSourceView;
			if(sqlView != null) {
				switch(mode) {
					case DataSourceEditingMode.Insert:
						return sqlView.InsertParameters;
					case DataSourceEditingMode.Update:
						return sqlView.UpdateParameters;
					case DataSourceEditingMode.Delete:
						return sqlView.DeleteParameters;
					default:
						throw new NotImplementedException();
				}
			}
			ObjectDataSourceView ndView = view as ObjectDataSourceView;
			if(ndView != null) {
				switch(mode) {
					case DataSourceEditingMode.Insert:
						return ndView.InsertParameters;
					case DataSourceEditingMode.Update:
						return ndView.UpdateParameters;
					case DataSourceEditingMode.Delete:
						return ndView.DeleteParameters;
					default:
						throw new NotImplementedException();
				}
			}
			return null;
		}
		/// <summary>
		/// The client key travels into the callback so the result can link it to the key the data
		/// source assigns.
		/// </summary>
		public void InsertDataCore(object clientKey, ASPxDataInsertingEventArgs e, GanttDataObjectType type) {
			DataSourceView view = GetDataSourceView(type);
			// Success and failure are recorded inside the callback, not after Insert returns.
			view.Insert(e.NewValues, (affectedRecords, exception) => OnDataSourceInsertCallback(affectedRecords, exception,  e, clientKey, type, ApplyResult));
		}
		public virtual void UpdateDataCore(ASPxDataUpdatingEventArgs e, GanttDataObjectType type) {
			DataSourceView view = GetDataSourceView(type);
			view.Update(e.Keys, e.NewValues, e.OldValues, (affectedRecords, exception) => OnDataSourceUpdateCallback(affectedRecords, exception, e, type, ApplyResult));
		}
		public virtual void DeleteDataCore(ASPxDataDeletingEventArgs e, GanttDataObjectType type) {
			DataSourceView view = GetDataSourceView(type);
			view.Delete(e.Keys, e.Values, (affectedRecords, exception) => OnDataSourceDeleteCallback(affectedRecords, exception, e, type, ApplyResult));
		}
		/// <summary>
		/// The ID the data source assigned to the newest row is read back through the per-type data
		/// helper.
		/// </summary>
		private object GetLastInsertedId(GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					return Gantt.TasksDataHelper.GetLastInsertedId();
				case GanttDataObjectType.Dependency:
					return Gantt.DependenciesDataHelper.GetLastInsertedId();
				case GanttDataObjectType.Resource:
					return Gantt.ResourcesDataHelper.GetLastInsertedId();
				case GanttDataObjectType.ResourceAssignment:
					return Gantt.ResourceAssignmentsDataHelper.GetLastInsertedId();
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// A type outside the four known cases raises no event.
		/// </summary>
		private void OnDataObjectInserted(GanttItemInsertedEventArgs e, GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					Gantt.RaiseTaskInserted(e);
					break;
				case GanttDataObjectType.Dependency:
					Gantt.RaiseDependencyInserted(e);
					break;
				case GanttDataObjectType.Resource:
					Gantt.RaiseResourceInserted(e);
					break;
				case GanttDataObjectType.ResourceAssignment:
					Gantt.RaiseResourceAssignmentInserted(e);
					break;
			}
		}
		/// <summary>
		/// Only tasks and resources raise an updated event, matching the types that DoUpdate sends.
		/// </summary>
		private void OnDataObjectUpdated(ASPxDataUpdatedEventArgs e, GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					Gantt.RaiseTaskUpdated(e);
					break;
				case GanttDataObjectType.Resource:
					Gantt.RaiseResourceUpdated(e);
					break;
			}
		}
		private void OnDataObjectDeleted(ASPxDataDeletedEventArgs e, GanttDataObjectType type) {
			switch(type) {
				case GanttDataObjectType.Task:
					Gantt.RaiseTaskDeleted(e);
					break;
				case GanttDataObjectType.Dependency:
					Gantt.RaiseDependencyDeleted(e);
					break;
				case GanttDataObjectType.Resource:
					Gantt.RaiseResourceDeleted(e);
					break;
				case GanttDataObjectType.ResourceAssignment:
					Gantt.RaiseResourceAssignmentDeleted(e);
					break;
			}
		}
		/// <summary>
		/// KeyValue is set before the inserted event is raised, and RegisterInsert reads it
		/// afterwards, so a handler can replace the key reported to the client. The insert counts
		/// as successful if there was no exception or a handler set ExceptionHandled; otherwise the
		/// exception message is recorded against the client key. The returned flag tells the
		/// DataSourceView whether the exception was dealt with.
		/// </summary>
		private bool OnDataSourceInsertCallback(int affectedRecords, Exception exception, ASPxDataInsertingEventArgs args, object clientKey, GanttDataObjectType type, ApplyChangesResult result) {
			GanttItemInsertedEventArgs e = new GanttItemInsertedEventArgs(affectedRecords, exception, args.NewValues);
			e.KeyValue = GetLastInsertedId(type);
			OnDataObjectInserted(e, type);
			bool handled = e.Exception == null || e.ExceptionHandled;
			if(handled) {
				result.RegisterInsert(e.KeyValue, clientKey, type);
			}
			else {
				result.RegisterInsertError(clientKey, type, e.Exception.Message);
			}
			return handled;
		}
		/// <summary>
		/// Same outcome rule as inserts, but the update success or error is recorded under the
		/// row's key values.
		/// </summary>
		private bool OnDataSourceUpdateCallback(int affectedRecords, Exception exception, ASPxDataUpdatingEventArgs args, GanttDataObjectType type, ApplyChangesResult result) {
			ASPxDataUpdatedEventArgs e = new ASPxDataUpdatedEventArgs(affectedRecords, exception, args);
			OnDataObjectUpdated(e, type);
			bool handled = e.Exception == null || e.ExceptionHandled;
			if(handled) {
				result.RegisterUpdate(e.Keys.Values, type);
			}
			else {
				result.RegisterUpdateError(e.Keys.Values, type, e.Exception.Message);
			}
			return handled;
		}
		/// <summary>
		/// Same outcome rule as updates, with success or error recorded under the deleted row's key
		/// values.
		/// </summary>
		private bool OnDataSourceDeleteCallback(int affectedRecords, Exception exception, ASPxDataDeletingEventArgs args, GanttDataObjectType type, ApplyChangesResult result) {
			ASPxDataDeletedEventArgs e = new ASPxDataDeletedEventArgs(affectedRecords, exception, args);
			OnDataObjectDeleted(e, type);
			bool handled = e.Exception == null || e.ExceptionHandled;
			if(handled) {
				result.RegisterDelete(e.Keys.Values, type);
			}
			else {
				result.RegisterDeleteError(e.Keys.Values, type, e.Exception.Message);
			}
			return handled;
		}
	}
}
