/*
 * Collects the outcome of applying client changes and shapes it for the client. DataUpdateResult
 * keeps lists of updated or deleted keys for each object type, while DataInsertResult pairs each
 * client key with the server key assigned on insert. ApplyChangesResult owns one of each plus an
 * error list. ToClient emits, for every GanttDataObjectType value, a table with "u", "i" and "d"
 * entries, using null where a type had no registered keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace DevExpress.Web.ASPxGantt.Internal {
	public abstract class DataUpdateResultBase {
		public abstract object GetResultByObjectType(GanttDataObjectType type);
	}
	public class DataUpdateResult : DataUpdateResultBase {
		/// <summary>
		/// Lists are created lazily by AddKey, so a type with no registered keys is absent and
		/// reports null instead of an empty list.
		/// </summary>
		public Dictionary<GanttDataObjectType, List<object>> SuccessInfo { get; private set; } = new Dictionary<GanttDataObjectType, List<object>>();
		public void AddKeys(ICollection keys, GanttDataObjectType type) {
			foreach (object key in keys) {
				AddKey(key, type);
			}
		}
		public void AddKey(object key, GanttDataObjectType type) {
			if (!SuccessInfo.ContainsKey(type))
				SuccessInfo[type] = new List<object>();
			SuccessInfo[type].Add(key);
		}
		public override object GetResultByObjectType(GanttDataObjectType type) {
			if (SuccessInfo.ContainsKey(type))
				return SuccessInfo[type];
			return null;
		}
		public virtual bool HasChanges(GanttDataObjectType type) {
			return SuccessInfo.ContainsKey(type) && SuccessInfo[type].Count > 0;
		}
	}
	public class DataInsertResult : DataUpdateResultBase {
		public Dictionary<GanttDataObjectType, Hashtable> InsertedKeysInfo { get; private set; } = new Dictionary<GanttDataObjectType, Hashtable>();
		/// <summary>
		/// Keys are paired by position: the i-th client key maps to the i-th server key. Both
		/// sequences must therefore share an order, and a server list shorter than the client list
		/// throws.
		/// </summary>
		public void AddKeys(IEnumerable<object> clientKeys, IEnumerable<object> serverKeys, GanttDataObjectType type) {
			List<object> clientKeysList = clientKeys.ToList();
			List<object> serverKeysList = serverKeys.ToList();
			for(int i = 0; i < clientKeysList.Count; i++) {
				AddKey(clientKeysList[i], serverKeysList[i], type);
			}
		}
		public void AddKey(object clientKey, object serverKey, GanttDataObjectType type) {
			if(!InsertedKeysInfo.ContainsKey(type)) {
				InsertedKeysInfo[type] = new Hashtable();
			}
			// Hashtable.Add throws if the same client key is registered twice for one type.
			InsertedKeysInfo[type].Add(clientKey, serverKey);
		}
		public override object GetResultByObjectType(GanttDataObjectType type) {
			if(InsertedKeysInfo.ContainsKey(type))
				return InsertedKeysInfo[type];
			return null;
		}
		public bool HasChanges(GanttDataObjectType type) {
			return InsertedKeysInfo.ContainsKey(type) && InsertedKeysInfo[type].Count > 0;
		}
		public IEnumerable<object> GetInsertedKeys(GanttDataObjectType type) {
			if(HasChanges(type)) {
				// Only the server keys are returned, and their order follows the Hashtable rather
				// than the order of insertion.
				return InsertedKeysInfo[type].Values.OfType<object>();
			}
			return new List<object>(); 
		}
	}
	public class ApplyChangesResult {
		public DataUpdateResult Updated { get; private set; } = new DataUpdateResult();
		public DataInsertResult Inserted { get; private set; } = new DataInsertResult();
		public DataUpdateResult Deleted { get; private set; } = new DataUpdateResult();
		public List<object> ErrorsInfo { get; private set; } = new List<object>();
		public string ItemType { get; set; }
		/// <summary>
		/// The server key comes first here, while AddKey takes the client key first.
		/// </summary>
		public void RegisterInsert(object serverKey, object clientKey, GanttDataObjectType type) {
			Inserted.AddKey(clientKey, serverKey, type);
		}
		public void RegisterInsert(IEnumerable<object> clientKeys, IEnumerable<object> serverKeys, GanttDataObjectType type) {
			Inserted.AddKeys(clientKeys, serverKeys, type);
		}
		public void RegisterDelete(ICollection serverKeys, GanttDataObjectType type) {
			Deleted.AddKeys(serverKeys, type);
		}
		public void RegisterUpdate(ICollection serverKeys, GanttDataObjectType type) {
			Updated.AddKeys(serverKeys, type);
		}
		public void RegisterInsertError(object clientKey, GanttDataObjectType type, string errorText) {
			RegisterErrorBase(clientKey, type, "i", errorText);
		}
		public void RegisterDeleteError(ICollection keys, GanttDataObjectType type, string errorText) {
			RegisterErrorBase(keys, type, "d", errorText);
		}
		public void RegisterUpdateError(ICollection keys, GanttDataObjectType type, string errorText) {
			RegisterErrorBase(keys, type, "u", errorText);
		}
		public void RegisterGlobalError(string errorText) {
			// Global errors carry no keys, operation or type, unlike the errors added by
			// RegisterErrorBase.
			ErrorsInfo.Add(new { error = errorText });
		}
		protected void RegisterErrorBase(object keys, GanttDataObjectType type, string operationKey, string errorText) {
			ErrorsInfo.Add(new { keys = keys, op = operationKey, type = type, error = errorText });
		}
		public bool HasErrors() {
			return ErrorsInfo.Count > 0;
		}
		public object ToClient() {
			Hashtable result = new Hashtable();
			result["itemType"] = ItemType;
			// Keys are the integer values of the enum, so the client table lines up with the
			// numeric type keys parsed by GanttApplyChangesRequest.
			result["success"] = Enum.GetValues(typeof(GanttDataObjectType)).OfType<GanttDataObjectType>()
				.ToDictionary(i => ((int)i), i => CreateClientDataChangesResult(i));
			result["errors"] = ErrorsInfo;
			return result;
		}
		protected object CreateClientDataChangesResult(GanttDataObjectType type) {
			Hashtable result = new Hashtable();
			result["u"] = Updated.GetResultByObjectType(type);
			result["i"] = Inserted.GetResultByObjectType(type);
			result["d"] = Deleted.GetResultByObjectType(type);
			return result;
		}
	}
}
