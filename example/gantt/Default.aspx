<%@ Page Language="C#" %>
<%@ Register Assembly="DevExpress.Web.ASPxGantt" Namespace="DevExpress.Web.ASPxGantt" TagPrefix="dx" %>
<%@ Import Namespace="System.Data.Common" %>
<script runat="server">
    // The host's part: the data sources, the control's settings and the page's client data.
    protected void Page_Init(object sender, EventArgs e)
    {
        DevExpress.Web.Internal.RenderUtils.RegisterLocalizationResourcesAsScriptBlocks = true;
        if (!IsPostBack)
            Gantt.SettingsGanttView.ViewType = GanttViewType.Weeks;
        Gantt.SettingsEditing.Enabled = true;
        Gantt.SettingsTaskList.Columns.Add(new GanttTextColumn { FieldName = "Title", Caption = "Task", Name = "TitleColumn" });
        Gantt.SettingsTaskList.Columns.Add(new GanttDateTimeColumn { FieldName = "Start", Caption = "Starts", SortOrder = DevExpress.Data.ColumnSortOrder.Ascending });
        Gantt.SettingsTaskList.Columns.Add(new GanttDateTimeColumn { FieldName = "End", Caption = "Ends" });
        Gantt.JSProperties["cpPageTitle"] = "Project plan";
        Gantt.CustomJSProperties += (s, args) => args.Properties["cpRenderedAt"] = "server";
    }

    // The control reads each new key with SELECT @@IDENTITY in the Inserted event; Mono's SqlDataSource
    // closes a connection it opened itself before that event, so the page opens each source's connection
    // at its first insert and closes those it opened at the end.
    readonly System.Collections.Generic.List<DbConnection> insertConnections = new System.Collections.Generic.List<DbConnection>();

    protected void Source_Inserting(object sender, SqlDataSourceCommandEventArgs e)
    {
        if (e.Command.Connection.State == System.Data.ConnectionState.Open)
            return;
        e.Command.Connection.Open();
        insertConnections.Add(e.Command.Connection);
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        foreach (DbConnection connection in insertConnections)
            connection.Close();
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Project plan</title></head>
<body>
    <form id="form1" runat="server">
        <dx:ASPxGantt ID="Gantt" runat="server" ClientInstanceName="gantt"
            TasksDataSourceID="TasksSource" DependenciesDataSourceID="DependenciesSource"
            ResourcesDataSourceID="ResourcesSource" ResourceAssignmentsDataSourceID="AssignmentsSource" />
        <asp:SqlDataSource ID="TasksSource" runat="server" ConnectionString="<%$ ConnectionStrings:gantt %>" ProviderName="MySql.Data.MySqlClient"
            SelectCommand="SELECT ID, ParentID, Title, `Start`, `End`, Progress, Color FROM gantt_tasks ORDER BY ID"
            InsertCommand="INSERT INTO gantt_tasks (ParentID, Title, `Start`, `End`, Progress, Color) VALUES (@ParentID, @Title, @Start, @End, @Progress, @Color)"
            UpdateCommand="UPDATE gantt_tasks SET ParentID=@ParentID, Title=@Title, `Start`=@Start, `End`=@End, Progress=@Progress, Color=@Color WHERE ID=@ID"
            DeleteCommand="DELETE FROM gantt_tasks WHERE ID=@ID" OnInserting="Source_Inserting">
            <UpdateParameters>
                <asp:Parameter Name="ParentID" Type="Int32" /><asp:Parameter Name="Title" /><asp:Parameter Name="Start" Type="DateTime" />
                <asp:Parameter Name="End" Type="DateTime" /><asp:Parameter Name="Progress" Type="Int32" /><asp:Parameter Name="Color" /><asp:Parameter Name="ID" Type="Int32" />
            </UpdateParameters>
            <InsertParameters>
                <asp:Parameter Name="ParentID" Type="Int32" /><asp:Parameter Name="Title" /><asp:Parameter Name="Start" Type="DateTime" />
                <asp:Parameter Name="End" Type="DateTime" /><asp:Parameter Name="Progress" Type="Int32" /><asp:Parameter Name="Color" />
            </InsertParameters>
            <DeleteParameters><asp:Parameter Name="ID" Type="Int32" /></DeleteParameters>
        </asp:SqlDataSource>
        <asp:SqlDataSource ID="DependenciesSource" runat="server" ConnectionString="<%$ ConnectionStrings:gantt %>" ProviderName="MySql.Data.MySqlClient"
            SelectCommand="SELECT ID, PredecessorID, SuccessorID, DependencyType FROM gantt_dependencies ORDER BY ID"
            InsertCommand="INSERT INTO gantt_dependencies (PredecessorID, SuccessorID, DependencyType) VALUES (@PredecessorID, @SuccessorID, @DependencyType)"
            UpdateCommand="UPDATE gantt_dependencies SET PredecessorID=@PredecessorID, SuccessorID=@SuccessorID, DependencyType=@DependencyType WHERE ID=@ID"
            DeleteCommand="DELETE FROM gantt_dependencies WHERE ID=@ID" OnInserting="Source_Inserting">
            <UpdateParameters>
                <asp:Parameter Name="PredecessorID" Type="Int32" /><asp:Parameter Name="SuccessorID" Type="Int32" /><asp:Parameter Name="DependencyType" Type="Int32" /><asp:Parameter Name="ID" Type="Int32" />
            </UpdateParameters>
            <InsertParameters>
                <asp:Parameter Name="PredecessorID" Type="Int32" /><asp:Parameter Name="SuccessorID" Type="Int32" /><asp:Parameter Name="DependencyType" Type="Int32" />
            </InsertParameters>
            <DeleteParameters><asp:Parameter Name="ID" Type="Int32" /></DeleteParameters>
        </asp:SqlDataSource>
        <asp:SqlDataSource ID="ResourcesSource" runat="server" ConnectionString="<%$ ConnectionStrings:gantt %>" ProviderName="MySql.Data.MySqlClient"
            SelectCommand="SELECT ID, Name, Color FROM gantt_resources ORDER BY ID" />
        <asp:SqlDataSource ID="AssignmentsSource" runat="server" ConnectionString="<%$ ConnectionStrings:gantt %>" ProviderName="MySql.Data.MySqlClient"
            SelectCommand="SELECT ID, TaskID, ResourceID FROM gantt_resource_assignments ORDER BY ID" />
    </form>
</body>
</html>
