/*
 * Binds an ASPxGantt to in-memory DataViews, with no page or site. It checks the client model JSON
 * the control produces and the date format of the tree list it builds. Table turns a
 * comma-separated column spec plus object rows into a DataView, and the gantt is bound through its
 * default field mappings except for the assignment key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Web.ASPxGantt;
using DevExpress.Web.Internal;
using Newtonsoft.Json.Linq;
using Xunit;

public class GanttTests
{
    static DataView Table(string columns, params object[][] rows)
    {
        DataTable table = new DataTable();
        foreach (string column in columns.Split(','))
        {
            // Each column is "Name" or "Name:TypeName". Without a type the column holds strings,
            // and System types resolve by their full name, as in "Start:System.DateTime".
            string[] parts = column.Split(':');
            table.Columns.Add(parts[0], parts.Length > 1 ? Type.GetType(parts[1]) : typeof(string));
        }
        // Values are positional, in the same order as the column spec.
        foreach (object[] row in rows)
            table.Rows.Add(row);
        return table.DefaultView;
    }

    [Fact]
    public void BoundTasksDependenciesResourcesAndAssignmentsGiveTheClientModel()
    {
        ASPxGantt gantt = new ASPxGantt { ID = "gantt" };
        gantt.TasksDataSource = Table("ID:System.Int32,ParentID:System.Int32,Title,Start:System.DateTime,End:System.DateTime,Progress:System.Int32,Color",
            new object[] { 1, null, "Plan", new DateTime(2026, 1, 5), new DateTime(2026, 1, 9), 50, "#ff0000" },
            new object[] { 2, 1, "Build", new DateTime(2026, 1, 12), new DateTime(2026, 1, 16), 0, null });
        gantt.DependenciesDataSource = Table("ID:System.Int32,PredecessorID:System.Int32,SuccessorID:System.Int32,DependencyType:System.Int32", new object[] { 7, 1, 2, 0 });
        gantt.ResourcesDataSource = Table("ID:System.Int32,Name,Color", new object[] { 3, "Ann", "#00ff00" });
        // The assignment rows use AssignmentID rather than ID as their key, so the mapping is
        // changed before binding.
        gantt.Mappings.ResourceAssignment.Key = "AssignmentID";
        gantt.ResourceAssignmentsDataSource = Table("AssignmentID:System.Int32,TaskID:System.Int32,ResourceID:System.Int32", new object[] { 9, 2, 3 });
        gantt.DataBind();

        // The client model is taken from the control's client properties, serialized and parsed
        // back for inspection.
        JObject model = JObject.Parse(HtmlConvertor.ToJSON(gantt.GetClientObjectProperties()["clientModelInfo"]));
        Assert.Equal(new[] { "Plan", "Build" }, model["tasks"].Select(t => (string)t["title"]));
        Assert.Equal(1, (int)model["tasks"][1]["parentId"]);
        Assert.Equal(new DateTime(2026, 1, 9), (DateTime)model["tasks"][0]["end"]);
        Assert.Equal(50, (int)model["tasks"][0]["progress"]);
        // Key, ends and type of dependency 7 are copied from its row: 7, 1, 2 and 0.
        Assert.Equal(new[] { 7, 1, 2, 0 }, new[] { "key", "predecessorId", "successorId", "type" }.Select(k => (int)model["dependencies"][0][k]));
        Assert.Equal("Ann", (string)model["resources"][0]["text"]);
        Assert.Equal(new[] { 9, 2, 3 }, new[] { "key", "taskId", "resourceId" }.Select(k => (int)model["resourceAssigments"][0][k]));
        // A tree list is built from the bound gantt, and its Start column must be a date column
        // with this edit format.
        var start = (DevExpress.Web.ASPxTreeList.TreeListDateTimeColumn)new DevExpress.Web.ASPxGantt.Internal.TreeListInitializer(gantt).CreateAndInitializeTreeList().Columns["Start"];
        Assert.Equal("dd/MM/yyyy hh:mm tt", start.PropertiesDateEdit.EditFormatString);
    }
}
