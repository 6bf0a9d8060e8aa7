/*
 * DataOperationInfo pairs the cancelable event args of a data operation with the kind of Gantt
 * object it targets. DataOperationDictionaries holds three ordered dictionaries for keys, old
 * values and new values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace DevExpress.Web.ASPxGantt.Internal {
	public class DataOperationInfo {
		public DataOperationInfo(CancelEventArgs args, GanttDataObjectType type) {
			Args = args;
			ObjectType = type;
		}
		public CancelEventArgs Args { get; private set; }
		public GanttDataObjectType ObjectType { get; private set; }
	}
	public class DataOperationDictionaries {
		public DataOperationDictionaries() {
		}
		/// <summary>
		/// Each dictionary is created with the instance and never replaced, so callers add entries
		/// to these same objects.
		/// </summary>
		public OrderedDictionary Keys { get; private set; } = new OrderedDictionary();
		public OrderedDictionary Values { get; private set; } = new OrderedDictionary();
		public OrderedDictionary NewValues { get; private set; } = new OrderedDictionary();
	}
}
