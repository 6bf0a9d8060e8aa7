/*
 * Builds the client model of a Gantt by projecting tasks, dependencies, resources and resource
 * assignments into lists of anonymous objects with short property names. GetClientModelInfo
 * gathers the four results into one Hashtable under fixed keys. Mappings are read from the owning
 * GanttDataUpdateHelper whenever they are requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
namespace DevExpress.Web.ASPxGantt.Internal {
	public class GanttClientModelHelper {
		/// <summary>
		/// These are the same one-letter operation keys used by GanttApplyChangesRequest and
		/// ApplyChangesResult.
		/// </summary>
		public const string UpdatedKey = "u";
		public const string InsertedKey = "i";
		public const string DeletedKey = "d";
		public GanttClientModelHelper(GanttDataUpdateHelper owner) {
			Owner = owner;
		}
		protected GanttDataUpdateHelper Owner { get; private set; }
		protected GanttMappings Mappings { get { return Owner.Mappings; } }
		public IDictionary GetClientModelInfo(IEnumerable<GanttTask> tasks, IEnumerable<GanttDependency> dependencies, IEnumerable<GanttResource> resources, IEnumerable<GanttResourceAssignment> resourceAssignments) {
			Hashtable result = new Hashtable();
			result["tasks"] = CreateTasksClientModel(tasks);
			result["dependencies"] = CreateDependenciesClientModel(dependencies);
			result["resources"] = CreateResourcesClientModel(resources);
			result["resourceAssigments"] = CreateResourceAssignmentsClientModel(resourceAssignments);
			return result;
		}
		public object CreateTasksClientModel(IEnumerable<GanttTask> tasks) {
			// A null or empty sequence yields null rather than an empty list, so the client gets
			// no value under that key. Count() enumerates the source once, and the projection then
			// enumerates it again.
			if(tasks == null || tasks.Count() == 0) return null;
			// ToList materializes the projection, so the returned value does not depend on
			// enumerating the source again later.
			return tasks.Select(t => new { key = t.ID, parentId = t.ParentID, title = t.Title, start = t.Start, end = t.End, progress = t.Progress, color = t.Color }).ToList();
		}
		public object CreateDependenciesClientModel(IEnumerable<GanttDependency> dependencies) {
			if(dependencies == null || dependencies.Count() == 0) return null;
			return dependencies.Select(d => new { key = d.ID, predecessorId = d.PredecessorID, successorId = d.SuccessorID, type = d.DependencyType }).ToList();
		}
		public object CreateResourcesClientModel(IEnumerable<GanttResource> resources) {
			if(resources == null || resources.Count() == 0) return null;
			return resources.Select(r => new { key = r.ID, text = r.Text, color = r.Color }).ToList();
		}
		public object CreateResourceAssignmentsClientModel(IEnumerable<GanttResourceAssignment> resourceAssignments) {
			if(resourceAssignments == null || resourceAssignments.Count() == 0) return null;
			return resourceAssignments.Select(r => new { key = r.ID, taskId = r.TaskID, resourceId = r.ResourceID }).ToList();
		}
	}
}
