/*
 * Supplies the Gantt's text. ASPxGanttLocalizer holds the built-in English string table and
 * answers lookups through the active localizer. Its static constructor arranges for that localizer
 * to come from ASPxGanttResourcesLocalizer, which is built with a new ASPxGanttLocalizer passed to
 * its base. Dialog buttons, captions and client script labels read their text through GetString.
 */
using System;
using DevExpress.Utils;
using DevExpress.Utils.Localization;
using DevExpress.Web.Localization;

namespace DevExpress.Web.ASPxGantt.Localization {
	public class ASPxGanttResourcesLocalizer : ASPxResLocalizerBase<ASPxGanttStringId> {
		public ASPxGanttResourcesLocalizer() : base(new ASPxGanttLocalizer()) { }

		/// <summary>
		/// Names the resource assembly and resx base name that the base class searches for
		/// translated strings.
		/// </summary>
		protected override string GlobalResourceAssemblyName { get { return "DevExpress.Web.ASPxGantt.v20.1"; } }
		protected override string ResxName { get { return "DevExpress.Web.ASPxGantt.LocalizationRes"; } }
	}

	public class ASPxGanttLocalizer : XtraLocalizer<ASPxGanttStringId> {
		/// <summary>
		/// A static constructor runs before any static member is first used, so the first GetString
		/// call registers the provider before Active is read; the provider creates resource
		/// localizers through CreateResLocalizerInstance.
		/// </summary>
		static ASPxGanttLocalizer() {
			SetActiveLocalizerProvider(new ASPxActiveLocalizerProvider<ASPxGanttStringId>(CreateResLocalizerInstance));
		}

		static XtraLocalizer<ASPxGanttStringId> CreateResLocalizerInstance() {
			return new ASPxGanttResourcesLocalizer();
		}

		/// <summary>
		/// Reads from whichever localizer is active rather than directly from this class's own
		/// table.
		/// </summary>
		public static string GetString(ASPxGanttStringId id) {
			return XtraLocalizer<ASPxGanttStringId>.Active.GetLocalizedString(id);
		}

		public override XtraLocalizer<ASPxGanttStringId> CreateResXLocalizer() {
			return CreateResLocalizerInstance();
		}

		/// <summary>
		/// Some entries are format strings whose {0} and {1} slots the caller fills; for example,
		/// QuarterAbbreviation with 3 gives "Q3". The task and resource delete confirmations
		/// contain HTML line-break elements.
		/// </summary>
		protected override void PopulateStringTable() {
			AddString(ASPxGanttStringId.OkButton, "OK");
			AddString(ASPxGanttStringId.CancelButton, "Cancel");
			AddString(ASPxGanttStringId.DeleteButton, "Delete");
			AddString(ASPxGanttStringId.ResourceManager, "Resource Manager");

			AddString(ASPxGanttStringId.Title, "Title");
			AddString(ASPxGanttStringId.Start, "Start");
			AddString(ASPxGanttStringId.End, "End");
			AddString(ASPxGanttStringId.Progress, "Progress");
			AddString(ASPxGanttStringId.Resources, "Resources");
			AddString(ASPxGanttStringId.Add, "Add");

			AddString(ASPxGanttStringId.NewTask, "New Task");
			AddString(ASPxGanttStringId.NewSubtask, "New Subtask");
			AddString(ASPxGanttStringId.TaskDetails, "Task Details");
			AddString(ASPxGanttStringId.DeleteTask, "Delete Task");
			AddString(ASPxGanttStringId.DeleteDependency, "Delete Dependency");
			AddString(ASPxGanttStringId.DoNothing, "Do nothing");
			AddString(ASPxGanttStringId.KeepDependencyAndMove, "Keep dependency and move");
			AddString(ASPxGanttStringId.TaskLinkedWarning, @"You try to move the '{0}' task linked by a dependency relation with the '{1}' task. How would you like to proceed?");
			AddString(ASPxGanttStringId.TaskCriticalLinkedWarning, "You cannot move task '{0}' from task '{1}' because this change would conflict with dependency rules. You can cancel this operation or delete the dependency to proceed.");
			AddString(ASPxGanttStringId.TaskDeleteConfirmation, "Deleting a task also deletes all its dependencies and subtasks.<br />Are you sure you want to delete this task?");
			AddString(ASPxGanttStringId.DependencyDeleteConfirmation, "Are you sure you want to delete a dependency from the task?");
			AddString(ASPxGanttStringId.ResourcesDeleteConfirmation, "Deleting a resource also removes it from tasks to which this resource is assigned.<br />Are you sure you want to delete these resources?<br />Resources: {0}");
			AddString(ASPxGanttStringId.NewResourceName, "New Resource Name");

			AddString(ASPxGanttStringId.QuarterAbbreviation, "Q{0}");

			AddString(ASPxGanttStringId.Undo, "Undo");
			AddString(ASPxGanttStringId.Redo, "Redo");

			AddString(ASPxGanttStringId.ExpandAll, "Expand All");
			AddString(ASPxGanttStringId.CollapseAll, "Collapse All");

			AddString(ASPxGanttStringId.AddNewTask, "Add New Task");
			AddString(ASPxGanttStringId.DeleteSelectedTask, "Delete Selected Task");

			AddString(ASPxGanttStringId.ZoomIn, "Zoom In");
			AddString(ASPxGanttStringId.ZoomOut, "Zoom Out");

			AddString(ASPxGanttStringId.FullScreen, "Full Screen");
		}
	}
}
