/*
 * Drives the gantt example site over HTTP. A class fixture starts the site's web host under mono
 * on a free loopback port, and each test reseeds four gantt tables before it fetches or posts to
 * Default.aspx. Every post first reads __VIEWSTATE from a fresh GET, then adds the callback fields
 * and the client state of each control. Results are read from the rendered HTML, from the JSON
 * handed to a client object's constructor in the page script, or from a callback reply after its
 * "0|" prefix. One test also checks ASPxTreeList column lookup directly, without the site.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DevExpress.Web.ASPxTreeList;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>The example page (example/gantt) served on 127.0.0.1 by the stand-in of xsp4 for the tests of this class.</summary>
public class GanttSiteFixture : IDisposable
{
    /// <summary>
    /// Kept so Dispose can kill it; xUnit builds the fixture once for the class and disposes it
    /// after the last test.
    /// </summary>
    private readonly Process m_host;

    public GanttSiteFixture()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries to the folder holding BackEnd.csproj. BaseDirectory ends
        // in '/', and GetDirectoryName("/a/b/") would return "/a/b", so the trim is what makes
        // each step drop one folder.
        while (!File.Exists(Path.Combine(root, "BackEnd.csproj")))
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        string site = Path.Combine(root, "example", "gantt");
        // Binding port 0 lets the system pick a free port; the probe is stopped so the host can
        // bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Arguments are the quoted host executable, the quoted site folder and the port. Output is
        // redirected so the next line can wait on it.
        m_host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(site, "bin", "WebHost.exe") + "\" \"" + site + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the host writes its first line, which is taken as the sign that it is
        // serving.
        m_host.StandardOutput.ReadLine();
        Url = "http://127.0.0.1:" + port + "/Default.aspx";
        // Three minutes leaves room for the first request, which may compile the page.
        Client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
    }

    public string Url { get; private set; }
    public HttpClient Client { get; private set; }

    public void Dispose()
    {
        m_host.Kill();
    }
}

public class GanttPageTests : IClassFixture<GanttSiteFixture>
{
    private readonly GanttSiteFixture m_site;

    public GanttPageTests(GanttSiteFixture site)
    {
        m_site = site;
        // Runs before every test because xUnit creates a new instance per test. Task 2 is a child
        // of task 1, dependency 7 links 1 to 2, and assignment 9 gives resource 3 to task 2.
        TestEnvironment.Sql("DELETE FROM gantt_tasks; DELETE FROM gantt_dependencies; DELETE FROM gantt_resources; DELETE FROM gantt_resource_assignments;"
            + "INSERT INTO gantt_tasks VALUES (1, NULL, 'Plan', '2026-01-05', '2026-01-09', 50, '#ff0000'), (2, 1, 'Build', '2026-01-12', '2026-01-16', 0, NULL);"
            + "INSERT INTO gantt_dependencies VALUES (7, 1, 2, 0); INSERT INTO gantt_resources VALUES (3, 'Ann', '#00ff00'); INSERT INTO gantt_resource_assignments VALUES (9, 2, 3)");
    }

    /// <summary>
    /// Blocks on the task, so a failed request surfaces as an AggregateException.
    /// </summary>
    string Get() { return m_site.Client.GetStringAsync(m_site.Url).Result; }

    /// <summary>A postback, or with a callback argument a callback, carrying the controls' client states (a name holding "$" is posted as it is).</summary>
    string Post(string callbackArgument, params string[] states)
    {
        // Each post fetches a new page for a current view state; if the field is absent, the group
        // value is an empty string.
        string page = Get();
        List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>> { Pair("__VIEWSTATE", Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) };
        // With a null argument the post is a plain postback without callback fields.
        if (callbackArgument != null)
        {
            form.Add(Pair("__CALLBACKID", "Gantt"));
            form.Add(Pair("__CALLBACKPARAM", callbackArgument));
        }
        // States come in name, value pairs, and a trailing unpaired name is ignored. "Gantt" is
        // posted as "Gantt$State", while "taskeditdialog$TxbName" is posted unchanged.
        for (int i = 0; i + 1 < states.Length; i += 2)
            form.Add(Pair(states[i].Contains("$") ? states[i] : states[i] + "$State", states[i + 1]));
        // The body is returned whatever the status code.
        return m_site.Client.PostAsync(m_site.Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    static KeyValuePair<string, string> Pair(string key, string value) { return new KeyValuePair<string, string>(key, value); }

    static JObject ClientObject(string page, string className)
    {
        // The lazy group stops at the first "});</script>" after the constructor call. Because "."
        // does not cross line breaks, the options object must sit on one line.
        return JObject.Parse(Regex.Match(page, "new " + Regex.Escape(className) + "\\('[^']*', (\\{.*?\\})\\);</script>").Groups[1].Value);
    }

    static JObject CallbackResult(string reply)
    {
        // A successful callback reply is "0|" followed by JSON, so the first two characters are
        // cut.
        Assert.StartsWith("0|", reply);
        return JObject.Parse(reply.Substring(2));
    }

    [Fact]
    public void PageCarriesTheClientModelOfTheTables()
    {
        JObject model = (JObject)ClientObject(Get(), "ASPxClientGantt")["clientModelInfo"];
        Assert.Equal(new[] { "Plan", "Build" }, model["tasks"].Select(t => (string)t["title"]));
        Assert.Equal(1, (int)model["tasks"][1]["parentId"]);
        Assert.Equal(new[] { 1, 2 }, new[] { (int)model["dependencies"][0]["predecessorId"], (int)model["dependencies"][0]["successorId"] });
        Assert.Equal("Ann", (string)model["resources"][0]["text"]);
        Assert.Equal(3, (int)model["resourceAssigments"][0]["resourceId"]);
    }

    [Fact]
    public void TaskListColumnsAndNodesAreRenderedSortedAndColumnsFoundByNameFieldOrCaption()
    {
        TestEnvironment.Sql("INSERT INTO gantt_tasks VALUES (3, NULL, 'Kickoff', '2026-01-01', '2026-01-02', 0, NULL)");
        string page = Get();
        Assert.Contains("<th>Task</th><th>Starts</th><th>Ends</th>", page);
        // The child row is rendered at data-level 1.
        Assert.Matches("data-key=\"2\" data-level=\"1\">\\s*<td>Build</td>", page);
        Assert.Equal(new[] { "3", "1", "2" }, Regex.Matches(page, "data-key=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Equal(new[] { "Kickoff", "Plan", "Build" }, ClientObject(page, "ASPxClientGantt")["clientModelInfo"]["tasks"].Select(t => (string)t["title"]));

        // The column lookup is checked directly. "Title" is both the first column's field name and
        // the second's caption, and it resolves to the first column; an unknown name gives null,
        // not an exception.
        ASPxTreeList treeList = new ASPxTreeList();
        TreeListTextColumn title = new TreeListTextColumn { Name = "TitleColumn", FieldName = "Title", Caption = "Task" };
        TreeListTextColumn notes = new TreeListTextColumn { FieldName = "Notes", Caption = "Title" };
        treeList.Columns.Add(title);
        treeList.Columns.Add(notes);
        Assert.Same(title, treeList.Columns["TitleColumn"]);
        Assert.Same(title, treeList.Columns["Title"]);
        Assert.Same(notes, treeList.Columns["Notes"]);
        Assert.Null(treeList.Columns["Missing"]);
    }

    [Fact]
    public void UpdateDataCallbackUpdatesInsertsAndDeletesAndReturnsEachNewKey()
    {
        string changes = "{\"batchEditClientModifiedValues\":{\"itemType\":\"0\",\"changes\":{\"0\":{\"u\":{\"2\":{\"2\":\"Build v2\"}},"
            + "\"i\":{\"tmp1\":{\"1\":1,\"2\":\"Test\",\"3\":\"2026-02-01T00:00:00\",\"4\":\"2026-02-03T00:00:00\",\"5\":10},"
            + "\"tmp2\":{\"1\":1,\"2\":\"Ship\",\"3\":\"2026-02-04T00:00:00\",\"4\":\"2026-02-05T00:00:00\",\"5\":0}}},"
            + "\"1\":{\"d\":{\"7\":{}},\"i\":{\"tmpd\":{\"1\":1,\"2\":2,\"3\":0}}}}}}";
        // Sends the batch as the Gantt control's client state with the UPDATEDATA callback.
        JObject result = CallbackResult(Post("UPDATEDATA", "Gantt", changes));
        Assert.Empty(result["updateResult"]["errors"]);
        // The success map sends each temporary id back with the key the database assigned.
        long newKey = (long)result["updateResult"]["success"]["0"]["i"]["tmp1"];
        Assert.Equal("Test", TestEnvironment.Sql("SELECT Title FROM gantt_tasks WHERE ID=@p0", newKey));
        Assert.Equal("Ship", TestEnvironment.Sql("SELECT Title FROM gantt_tasks WHERE ID=@p0", (long)result["updateResult"]["success"]["0"]["i"]["tmp2"]));
        Assert.Equal("Build v2", TestEnvironment.Sql("SELECT Title FROM gantt_tasks WHERE ID=2"));
        // Dependency 7 is deleted and one dependency is inserted, so the table holds a single row,
        // whose ID must equal the returned key.
        Assert.Equal((long)result["updateResult"]["success"]["1"]["i"]["tmpd"], Convert.ToInt64(TestEnvironment.Sql("SELECT ID FROM gantt_dependencies")));
        // The reply also carries the re-rendered tree list, which already shows the inserted task.
        Assert.Contains("<td>Test</td>", (string)result["treeListData"]["html"]);
    }

    [Fact]
    public void DialogFormsAreRenderedByCallbackWithThePostedValues()
    {
        // The posted text box value must come back in the rendered input, so the dialog is built
        // from the posted values.
        string taskEdit = Post("DialogForm", "Gantt", "{\"currentDialog\":\"taskeditdialog\"}", "taskeditdialog$TxbName", "Typed title");
        Assert.StartsWith("0|<div id=\"taskeditdialog_dxpMainPanel\">", taskEdit);
        Assert.Contains("name=\"taskeditdialog$TxbName\" value=\"Typed title\"", taskEdit);
        Assert.Contains("<label>Progress</label>", taskEdit);
        Assert.Contains(">Resource Manager</a>", taskEdit);
        string alert = Post("DialogForm", "Gantt", "{\"currentDialog\":\"alertdialog\"}");
        // The alert dialog offers exactly three radio choices.
        Assert.Equal(3, Regex.Matches(alert, "type=\"radio\"").Count);
        Assert.Contains("Keep dependency and move", alert);
    }

    [Fact]
    public void ToolbarContextMenuLocalizationScriptsAndLicenceNoticeAreRendered()
    {
        string page = Get();
        // The toolbar's item names are compared in exact order. Singleline lets the match span
        // lines, but it ends at the first closing div.
        Assert.Equal(new[] { "6", "7", "11", "12", "0", "2", "8", "9", "10" }, Regex.Matches(Regex.Match(page, "<div id=\"GTM\">(.*?)</div>", RegexOptions.Singleline).Value, "data-name=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        // The context menu is read from the array literal assigned in the page script up to ";\n".
        // Its top-level names and the first item's sub-items are checked in order.
        JArray menu = JArray.Parse(Regex.Match(page, "ASPxClientGantt.PopupMenuItemProperties=(.*?);\n").Groups[1].Value);
        Assert.Equal(new[] { "5", "4", "2", "3" }, menu.Select(i => (string)i["name"]));
        Assert.Equal(new[] { "0", "1" }, menu[0]["items"].Select(i => (string)i["name"]));
        Assert.Contains("ASPxClientGantt.ASPxGanttDialogList.Labels={", page);
        Assert.Contains("\"TaskInformation\":\"Task Details\"", page);
        Assert.Contains("<div class=\"dx-license-notice\">ASPxGantt is not licensed.</div>", page);
    }

    [Fact]
    public void SettingsReachTheClientAreKeptAfterPostbacksAndTheViewIsReadBackFromClientState()
    {
        JObject client = ClientObject(Get(), "ASPxClientGantt");
        Assert.Equal(4, (int)client["ganttViewSettings"]["viewType"]);
        Assert.True((bool)client["settingsEditing"]["enabled"]);
        Assert.NotNull(client["settingsValidation"]);
        Assert.NotNull(client["workTimeRules"]);
        Assert.NotNull(client["mappings"]);

        // A postback without state keeps the page's view type, while posting Gantt$State with view
        // type 1 changes it, so the server reads the view back from client state.
        Assert.Equal(4, (int)ClientObject(Post(null), "ASPxClientGantt")["ganttViewSettings"]["viewType"]);
        JObject posted = ClientObject(Post(null, "Gantt", "{\"ganttViewSettings\":{\"viewType\":1}}"), "ASPxClientGantt");
        Assert.Equal(1, (int)posted["ganttViewSettings"]["viewType"]);
    }

    [Fact]
    public void PageSuppliedJSPropertiesReachTheClientObject()
    {
        JObject client = ClientObject(Get(), "ASPxClientGantt");
        // These values are supplied by the page and must appear among the client object's
        // properties.
        Assert.Equal("Project plan", (string)client["cpPageTitle"]);
        Assert.Equal("server", (string)client["cpRenderedAt"]);
        Assert.Equal("gantt", (string)client["clientInstanceName"]);
    }

    [Fact]
    public void FilterRowAndSearchTextReachTheTreeListFilterHelper()
    {
        // Collects the first cell of each rendered row whose level is a single digit.
        Func<string, string[]> titles = page => Regex.Matches(page, "data-level=\"\\d\">\\s*<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        // Posting through the tree list's state "gtl": the title filter "bu" keeps only Build, and
        // the Start filter keeps only Plan. Search text "LA" keeps Plan alone, so the search
        // ignores case.
        Assert.Equal(new[] { "Build" }, titles(Post(null, "gtl", "{\"filterRow\":{\"Title\":\"bu\"}}")));
        Assert.Equal(new[] { "Plan" }, titles(Post(null, "gtl", "{\"filterRow\":{\"Start\":\"2026-01-05\"}}")));
        Assert.Equal(new[] { "Plan" }, titles(Post(null, "gtl", "{\"searchText\":\"LA\"}")));
    }
}
