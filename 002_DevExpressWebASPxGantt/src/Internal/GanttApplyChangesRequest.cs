/*
 * Parses a client change payload held in a Hashtable into inserted, updated and deleted items for
 * each object type. The constructor creates one GanttItemChanges for every GanttDataObjectType
 * value. Mappings are then set or loaded before LoadClientChanges walks the "changes" table, which
 * is keyed by the numeric value of each type. For each type, the "u", "i" and "d" entries become
 * dictionaries keyed by item key. Numeric field names are translated into data-source field names
 * through the mappings, so the mappings must be present before any changes load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace DevExpress.Web.ASPxGantt.Internal {
	/// <summary>
	/// Holds the changes of one object type; a property stays null when the payload had no matching
	/// entry for it.
	/// </summary>
	public class GanttItemChanges {
		public Dictionary<object, Dictionary<string, object>> Inserted { get; set; }
		public Dictionary<object, Dictionary<string, object>> Updated { get; set; }
		public IEnumerable<object> Deleted { get; set; }
	}
	public class GanttApplyChangesRequest {
		public const string ItemKey = "dx_gtiu_key";
		public const string ItemTypeKey = "itemType";
		public const string MappingsKey = "mappings";
		public const string ChangesKey = "changes";
		public GanttApplyChangesRequest(GanttMappings mappings, Hashtable args) : this() {
			Mappings = mappings;
			LoadClientChanges(args);
		}
		public GanttApplyChangesRequest(Hashtable args) : this() {
			LoadMappings(args);
			LoadClientChanges(args);
		}
		/// <summary>
		/// ChangesMap is filled up front, so the indexer finds an entry for every enum value even
		/// when the payload leaves a type out.
		/// </summary>
		public GanttApplyChangesRequest() {
			ChangesMap = Enum.GetValues(typeof(GanttDataObjectType)).OfType<GanttDataObjectType>()
				.ToDictionary(i => i, i => new GanttItemChanges());
		}
		protected Dictionary<GanttDataObjectType, GanttItemChanges> ChangesMap { get; set; }
		protected GanttMappings Mappings { get; private set; }
		public GanttItemChanges this[GanttDataObjectType type] {
			get { return ChangesMap[type]; }
		}
		public virtual void LoadClientChanges(Hashtable data) {
			if(data == null) return;
			ItemType = data.ContainsKey(ItemTypeKey) ? (string)data[ItemTypeKey] : string.Empty;
			if(data.ContainsKey(ChangesKey)) {
				var changesForItems = data[ChangesKey] as Hashtable;
				// Each key is passed through Convert.ToInt32 and then cast to the enum, so it may
				// arrive as either a number or a numeric string.
				var allItems = changesForItems.Cast<DictionaryEntry>().ToDictionary(d => (GanttDataObjectType)(Convert.ToInt32(d.Key)), d => d.Value as Hashtable);
				foreach (var changeEntry in allItems) {
					LoadItemChanges(changeEntry.Key, changeEntry.Value);
				}
			}
		}
		protected void LoadMappings(Hashtable changes) {
			// Mappings are created only when none were supplied, and are then read from the
			// payload's "mappings" entry.
			if(Mappings == null) Mappings = new GanttMappings(null);
			Mappings.LoadFromClient(changes[MappingsKey]);
		}
		protected void LoadItemChanges(GanttDataObjectType type, Hashtable changes) {
			if(changes == null) return;
			GanttItemChanges items = ChangesMap[type];
			// A missing "u", "i" or "d" entry resets that property to null, so a second load
			// replaces earlier values instead of merging with them.
			items.Updated = changes.ContainsKey("u") ? GetDataForDataSource(type, changes["u"]) : null;
			items.Inserted = changes.ContainsKey("i") ? GetDataForDataSource(type, changes["i"]) : null;
			items.Deleted = changes.ContainsKey("d") ? GetDeletedKeys(changes["d"]) : null;
		}
		public Dictionary<object, Dictionary<string, object>> GetDataForDataSource(GanttDataObjectType type, object clientData) {
			Dictionary<object, Dictionary<string, object>> dataDictionary = GetDataDictionary(clientData);
			if(dataDictionary == null) return null;
			return dataDictionary.ToDictionary(e => e.Key, e => ChangeFieldNamesForDataSource(type, e.Value));
		}
		protected Dictionary<string, object> ChangeFieldNamesForDataSource(GanttDataObjectType type, Dictionary<string, object> data) {
			return data.ToDictionary(t => GetFieldName(type, t.Key), t => t.Value);
		}
		/// <summary>
		/// An integer key such as "2" is a column index resolved through the mappings for the type;
		/// any other key is used unchanged as the field name.
		/// </summary>
		string GetFieldName(GanttDataObjectType type, object key) {
			int index;
			if(int.TryParse(key.ToString(), out index))
				return Mappings[type].GetFieldName(index);
			return key.ToString();
		}
		protected Dictionary<object, Dictionary<string, object>> GetDataDictionary(object data) {
			var clientObjects = data as Hashtable;
			if(clientObjects == null) return null;
			var result = new Dictionary<object, Dictionary<string, object>>();
			foreach (DictionaryEntry pair in clientObjects) {
				var obj = pair.Value as Hashtable;
				// The item key is taken from inside the item under ItemKey when present, otherwise
				// from the outer table key; ItemKey is then removed from the field values. Two
				// items that resolve to the same key make Add throw.
				var key = obj.ContainsKey(ItemKey) ? obj[ItemKey] : pair.Key;
				Dictionary<string, object> values = obj.OfType<DictionaryEntry>()
					.Where(e => e.Key.ToString() != ItemKey)
					.ToDictionary(e => e.Key.ToString(), e => e.Value);
				result.Add(key, values);
			}
			return result;
		}
		protected IEnumerable<object> GetDeletedKeys(object clientData) {
			var clientObjects = clientData as Hashtable;
			if(clientObjects == null) return null;
			List<object> result = new List<object>();
			foreach (DictionaryEntry pair in clientObjects) {
				var obj = pair.Value as Hashtable;
				// Only the keys of deleted items are kept; the rest of each item's data is
				// ignored.
				var key = obj.ContainsKey(ItemKey) ? obj[ItemKey] : pair.Key;
				result.Add(key);
			}
			return result;
		}
		public string ItemType { get; set; }
	}
}
