/*
 * Client callbacks reach the Gantt as a command string. ParseCommandArgs splits it into an ID and
 * a JSON table, the factory maps the ID to a command, and the command's helper forwards to the
 * Gantt's data update helper. Only UPDATEDATA is recognized: its command selects all data, applies
 * the client's changes and reports them along with the Gantt settings.
 */
using System;
using System.Collections;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal
{
	public class GanttCallbackCommandId {
		public const string UpdateData = "UPDATEDATA";
	}
	public static class GanttCommandFactory {
		public static GanttCommand CreateCommandByArgs(GanttCallbackHelper helper, string args) {
			string id;
			Hashtable info;
			GanttCallbackArgsReader.ParseCommandArgs(args, out id, out info);
			return CreateCommandInstance(helper, id, info);
		}
		public static GanttCommand CreateCommandInstance(GanttCallbackHelper helper, string id, Hashtable info) {
			switch(id) {
				case GanttCallbackCommandId.UpdateData:
					return new GanttUpdateCommand(helper, info);
				default:
					// Any other ID fails here, including one with different letter case.
					throw new System.ArgumentException("Unknown command");
			}
		}
	}

	public class GanttCallbackArgsReader {
		public static string ArgumentSeparator = "|";

		public GanttCallbackArgsReader(string callbackArgs) {
			CallbackArgs = callbackArgs;
		}
		protected string CallbackArgs { get; private set; }
		/// <summary>
		/// This is only a prefix test, so any text beginning with UPDATEDATA counts, whether or not
		/// a separator and info follow.
		/// </summary>
		public bool IsCommandCallback { get { return CallbackArgs.StartsWith(GanttCallbackCommandId.UpdateData); } }
		public bool IsDialogCallback { get { return CallbackArgs.StartsWith("DialogForm"); } }
		/// <summary>
		/// Only the first separator splits the string, so any later ones stay inside the JSON.
		/// "UPDATEDATA|{...}" yields the ID "UPDATEDATA" and the parsed table, while "UPDATEDATA"
		/// or "UPDATEDATA|" yields an empty table. Any failure, including null args or malformed
		/// JSON, comes out as a bare ArgumentException.
		/// </summary>
		public static void ParseCommandArgs(string args, out string commandId, out Hashtable commandInfo) {
			try {
				int indexOfArgSeparator = args.IndexOf(ArgumentSeparator);
				var id = indexOfArgSeparator < 0 ? args : args.Substring(0, indexOfArgSeparator);
				var info = indexOfArgSeparator < 0 ? string.Empty : args.Substring(1 + indexOfArgSeparator);
				commandId = id;
				commandInfo = string.IsNullOrEmpty(info) ? new Hashtable() : HtmlConvertor.FromJSON<Hashtable>(info);
			}
			catch {
				throw new System.ArgumentException();
			}
		}
	}

	public class GanttCallbackHelper {
		public GanttCallbackHelper(ASPxGantt gantt) {
			Gantt = gantt;
		}
		public ASPxGantt Gantt { get; private set; }
		public void UpdateClientDataChanges() {
			DataHelper.UpdateClientDataChanges();
		}
		public object GetUpdateClientDataChangesResult() {
			return DataHelper.GetUpdateClientDataChangesResult();
		}
		public object GetTreeListCallbackResult() {
			return Gantt.GetTreeListCallbackResult();
		}
		public bool IsTreeListCallbackResultRequired() {
			return DataHelper.TaskDataUpdated();
		}
		public object GetTasksClientInfo() {
			return DataHelper.GetTasksClientInfo();
		}
		protected GanttDataUpdateHelper DataHelper { get { return Gantt.DataUpdateHelper; } }
	}

	public abstract class GanttCommand {
		protected GanttCommand(GanttCallbackHelper helper, Hashtable info) {
			Helper = helper;
			Info = info;
		}
		protected GanttCallbackHelper Helper { get; private set; }
		protected ASPxGantt Gantt { get { return Helper.Gantt; } }
		protected Hashtable Info { get; private set; }
		public abstract void Execute();
		/// <summary>
		/// The base result carries only the Gantt settings, and subclasses add their own keys to
		/// it.
		/// </summary>
		public virtual IDictionary GetCallbackResult() {
			IDictionary result = new Hashtable();
			Gantt.AppendGanttSettingsClientInfo(result);
			return result;
		}
	}

	public class GanttUpdateCommand : GanttCommand {
		public GanttUpdateCommand(GanttCallbackHelper helper, Hashtable info)
			: base(helper, info) {
		}
		public override void Execute() {
			Gantt.PerformSelectAll();
			Helper.UpdateClientDataChanges();
		}
		public override IDictionary GetCallbackResult() {
			IDictionary result = base.GetCallbackResult();
			result.Add("updateResult", Helper.GetUpdateClientDataChangesResult());
			// Tree list data and tasks are added only when task data changed, so both keys may be
			// absent from the result.
			if(Helper.IsTreeListCallbackResultRequired()) {
				result.Add("treeListData", Helper.GetTreeListCallbackResult());
				result.Add("tasks", Helper.GetTasksClientInfo());
			}
			return result;
		}
	}
}
