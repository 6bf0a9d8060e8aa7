/*
 * Holds two independent helpers. A web resource handler named GanttLocalization returns a script
 * that assigns the default popup menu items, dialog labels and culture strings, each serialized as
 * JSON, to static ASPxClientGantt fields. GanttTaskTree links a flat sequence of tasks into a
 * parent-child tree under a root item that has no task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using DevExpress.Utils;
using DevExpress.Web.ASPxGantt.Localization;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
	public sealed class GanttLocalizationCustomWebResourceHandlerProvider : ICustomWebResourceHandlerProvider {
		void ICustomWebResourceHandlerProvider.RegisterCustomWebResourceHandlers(Dictionary<string, Function<string, string>> handlers) {
			handlers.Add("GanttLocalization", GetLocalizationDelegate());
		}
		private static Function<string, string> GetLocalizationDelegate() {
			// The parameter is ignored, and each call rebuilds the script from the current
			// localized strings: one statement per section, each ending in a semicolon and a
			// newline.
			return new Function<string, string>((p) => {
				var stringBuilder = new StringBuilder();
				stringBuilder.Append(GetPopupMenuItems());
				stringBuilder.Append(GetDialogLabels());
				stringBuilder.Append(GetCultureInfo());
				return stringBuilder.ToString();
			});
		}
		static string GetPopupMenuItems() {
			var collection = new GanttPopupMenuItemCollection();
			collection.CreateDefaultItems();
			return "ASPxClientGantt.PopupMenuItemProperties=" + HtmlConvertor.ToJSON(collection.Serialize()) + ";\n";
		}
		static string GetDialogLabels() {
			return "ASPxClientGantt.ASPxGanttDialogList.Labels=" + HtmlConvertor.ToJSON(new Hashtable { 
				{ "TaskInformation", ASPxGanttLocalizer.GetString(ASPxGanttStringId.TaskDetails) }, 
				{ "Resources", ASPxGanttLocalizer.GetString(ASPxGanttStringId.ResourceManager) }, 
				{ "TaskLinkedWarning", ASPxGanttLocalizer.GetString(ASPxGanttStringId.TaskLinkedWarning) }, 
				{ "TaskCriticalLinkedWarning", ASPxGanttLocalizer.GetString(ASPxGanttStringId.TaskCriticalLinkedWarning) }, 
				{ "TaskDeleteConfirmation", ASPxGanttLocalizer.GetString(ASPxGanttStringId.TaskDeleteConfirmation) }, 
				{ "DependencyDeleteConfirmation", ASPxGanttLocalizer.GetString(ASPxGanttStringId.DependencyDeleteConfirmation) }, 
				{ "ResourcesDeleteConfirmation", ASPxGanttLocalizer.GetString(ASPxGanttStringId.ResourcesDeleteConfirmation) }, 
			}) + ";\n";
		}
		static string GetCultureInfo() {
			return "ASPxClientGantt.CulterInfo=" + HtmlConvertor.ToJSON(new Hashtable { 
				{ "QuarterAbbreviation", ASPxGanttLocalizer.GetString(ASPxGanttStringId.QuarterAbbreviation) }, 
				{ "Start", ASPxGanttLocalizer.GetString(ASPxGanttStringId.Start) }, 
				{ "End", ASPxGanttLocalizer.GetString(ASPxGanttStringId.End) }, 
				{ "Progress", ASPxGanttLocalizer.GetString(ASPxGanttStringId.Progress) }, 
			}) + ";\n";
		}
	}

	public class GanttTaskTree {
		public GanttTaskTree() {
			Root = new GanttTaskTreeItem(null, null);
		}
		public GanttTaskTreeItem Root { get; private set; }
		/// <summary>
		/// Tasks are keyed by ID, so a duplicate or null ID makes ToDictionary throw, and a null
		/// Tasks gives a tree with only the root. A task whose parent ID is null or not among the
		/// tasks hangs from Root: tasks 1, 2 (parent 1) and 3 (parent 9) give Root→1→2 and Root→3.
		/// With parentAutoCalc, only the immediate parent is recalculated, once per child attached,
		/// and Root never is.
		/// </summary>
		public static GanttTaskTree Create(IEnumerable<GanttTask> Tasks, bool parentAutoCalc = false) {
			var tree = new GanttTaskTree();
			if(Tasks == null)
				return tree;
			var dictionary = Tasks.ToDictionary(t => t.ID, t => new GanttTaskTreeItem(t, null));
			foreach(var pair in dictionary) {
				var id = pair.Key;
				var item = pair.Value;
				var pid = item.Task.ParentID;
				var parentItem = pid == null || !dictionary.ContainsKey(pid) ? tree.Root : dictionary[pid];
				item.Parent = parentItem;
				parentItem.Children.Add(item);
				if(parentAutoCalc && parentItem != tree.Root) {
					parentItem.UpdateByChildren();
				}
			}
			return tree;
		}
	}
}
