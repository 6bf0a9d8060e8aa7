/*
 * Builds the server-side markup for a Gantt web control: a task-list tree grid and a chart area
 * divided by a separator bar, plus an optional toolbar, a dialog popup and a popup menu.
 * TreeListInitializer creates the tree list and configures it from the owner's settings. It then
 * adds columns, using defaults when none are configured, loads tasks if none are loaded yet, and
 * walks the task tree to append one node per task. GanttTreelistRenderHelper adjusts the tree
 * list's borders, column spans and scroll behavior. GanttControl creates its container divs before
 * filling them, and GanttControlDesignTime replaces all of this with a static table preview.
 */
namespace DevExpress.Web.ASPxGantt.Internal {
	using DevExpress.Utils;
	using DevExpress.Web.ASPxTreeList;
	using DevExpress.Web.ASPxTreeList.Internal;
	using DevExpress.Web.Internal;
	using DevExpress.Web.Rendering;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	/// <summary>
	/// Render helper for the gantt tree list; its overrides force client tree key info, hide the
	/// vertical scrollbar and give a bottom border only to the last real data row.
	/// </summary>
	public class GanttTreelistRenderHelper : TreeListRenderHelper {
		public GanttTreelistRenderHelper(GanttTreeList treelist) : base(treelist) {
		}
		public override bool RequireClientTreeKeyInfo { get { return true; } }
		public override bool NeedExactStyleTable { get { return false; } }
		public override bool NeedHideVerticalScrollBar { get { return true; } }
		protected override bool CanRenderStyleTable { get { return true; } }
		/// <summary>
		/// The empty-data row spans the wide data cell span at level 0, plus one more when no node
		/// is indented; for example, a base span of 3 becomes 4 for a flat task list.
		/// </summary>
		public override int GetEmptyRowColSpan() {
			int ret = GetWideDataCellColumnSpan(0);
			if(TreeDataHelper.MaxVisibleLevel == 0) ret++;
			return ret;
		}
		protected override bool NeedHorzScrollExtraCel { get { return false; } }
		public override bool IsRootHeaderIndentVisible { get { return false; } }
		/// <summary>
		/// The header's first cell always spans at least two columns: a base span of 0 or 1 gives
		/// 2, and a base span of 2 gives 3.
		/// </summary>
		public override int HeaderFirstColumnSpan { get { return Math.Max(base.HeaderFirstColumnSpan + 1, 2); } }
		/// <summary>
		/// With horizontal grid lines off, no top border is drawn. Row 0 gets one only when the
		/// header row is hidden and outer grid lines are not suppressed, so with the initializer's
		/// SuppressOuterGridLines = true it never does.
		/// </summary>
		public override bool GetDataCellBorderTopVisible(int rowIndex) {
			if(!HorzGridLinesVisible) return false;
			return rowIndex != 0 || (!IsHeaderRowVisible && !SuppressOuterGridLines);
		}
		/// <summary>
		/// The aux-row and last-html-row flags are ignored; only the position among the data rows
		/// decides.
		/// </summary>
		public override bool GetDataCellBorderBottomVisible(int rowIndex, bool isAuxRow, bool isLastHtmlRow) {
			return IsLastVisibleDataRow(rowIndex);
		}
		/// <summary>
		/// In an indented row, the first visible column drops its left border, so no line is drawn
		/// between the indent cells and that column.
		/// </summary>
		public override bool GetDataCellBorderLeftVisible(int rowIndex, TreeListColumn column) {
			bool isFirstCol = column == FirstVisibleColumn;
			TreeListRowInfo rowInfo = GetRowInfo(rowIndex);
			if(isFirstCol && rowInfo.Indents.Count > 0) return false;
			return base.GetDataCellBorderLeftVisible(rowIndex, column);
		}
		public override bool IndentCellNeedBorderClassName { get { return true; } }
		/// <summary>
		/// Indent cells get a top border on every row except the first.
		/// </summary>
		public override bool GetIndentCellBorderTopVisible(int rowIndex) {
			return rowIndex > 0;
		}
		public override bool GetIndentCellBorderBottomVisible(int rowIndex) {
			return IsLastVisibleDataRow(rowIndex);
		}
		/// <summary>
		/// Counts the TreeListDataRow rows of the rendered data table to find the last one. If that
		/// final row is an error row or a batch-edit template row, the row before it counts as
		/// last, unless it is the only row. For example, with rows [data, data, error],
		/// lastRowIndex drops from 2 to 1, so row 1 gets the bottom border.
		/// </summary>
		bool IsLastVisibleDataRow(int rowIndex) {
			Table dataTable = this.TreeList.GetDataTable();
			IEnumerable<TreeListDataRow> dataRows = dataTable.Rows.OfType<TreeListDataRow>();
			int lastRowIndex = dataRows.Count() - 1;
			if(lastRowIndex != rowIndex) {
				TableRow lastDataRow = dataRows.Last();
				bool isLastDataRowTechRow = lastDataRow is TreeListErrorRow || lastDataRow is TreeListBatchEditEtalonDataRow;
				if(isLastDataRowTechRow && lastRowIndex > 0)
					lastRowIndex--;
			}
			return rowIndex == lastRowIndex;
		}
	}
	/// <summary>
	/// Creates and fills the GanttTreeList that shows the owner's task list.
	/// </summary>
	public class TreeListInitializer {
		/// <summary>
		/// Used as the ID of every tree list this class creates.
		/// </summary>
		public const string GanttTreeListIdPostfix = "gtl";
		public TreeListInitializer(ASPxGantt owner) {
			this.Owner = owner;
		}
		public GanttTaskListSettings Settings {
			get { return Owner.SettingsTaskList; }
		}
		/// <summary>
		/// Subclasses can override CreateTreeList to return a derived tree list; the ID and all
		/// initialization are still applied here.
		/// </summary>
		public GanttTreeList CreateAndInitializeTreeList() {
			var treeList = CreateTreeList();
			treeList.ID = GanttTreeListIdPostfix;
			Initialize(treeList);
			return treeList;
		}
		protected virtual GanttTreeList CreateTreeList() {
			return new GanttTreeList();
		}
		/// <summary>
		/// Columns must be populated before nodes, because PopulateColumns fills CustomFields,
		/// which CreateTreeListNodeCore reads for every node. Tasks are selected only when the
		/// owner has none, so an already loaded task list is reused.
		/// </summary>
		protected virtual void Initialize(GanttTreeList treeList) {
			treeList.Owner = Owner;
			InitializeSettings(treeList);
			InitializeDataSettings(treeList);
			InitializeSizes(treeList);
			this.PopulateColumns(treeList);
			if(Owner.Tasks == null || Owner.Tasks.Count == 0)
				Owner.PerformSelectTasks();
			CreateTreeListNodes(treeList, Owner.TaskTree);
		}
		protected void InitializeSizes(GanttTreeList treeList) {
			treeList.Width = Unit.Percentage(100.0);
			treeList.Height = Unit.Percentage(100.0);
		}
		/// <summary>
		/// The theme is the owner's, or the global theme when that is empty; with both empty, no
		/// sprite path is set. A theme named X gives "~/App_Themes/X/TreeList/sprite.css".
		/// </summary>
		protected void InitializeSettings(GanttTreeList treeList) {
			treeList.ParentSkinOwner = Owner;
			string theme = !string.IsNullOrEmpty(Owner.Theme) ? Owner.Theme : ASPxWebControl.GlobalTheme;
			if(!string.IsNullOrEmpty(theme)) {
				treeList.Images.SpriteCssFilePath = string.Format("~/App_Themes/{0}/TreeList/sprite.css", theme);
			}
			treeList.EnableViewState = false;
			treeList.Settings.HorizontalScrollBarMode = ScrollBarMode.Auto;
			treeList.Settings.VerticalScrollBarMode = ScrollBarMode.Visible;
			treeList.Settings.SuppressOuterGridLines = true;
			treeList.Settings.GridLines = GridLines.Both;
			treeList.SettingsResizing.ColumnResizeMode = ColumnResizeMode.NextColumn;
			treeList.SettingsResizing.Visualization = ResizingMode.Live;
			treeList.SettingsBehavior.AllowSort = Owner.SettingsTaskList.AllowSort;
			treeList.SettingsBehavior.AllowEllipsisInText = true;
			treeList.SettingsBehavior.AutoExpandAllNodes = true;
			treeList.SettingsBehavior.AllowFocusedNode = true;
			// The edit mode is set only when editing is enabled, but the three data-security flags
			// below are copied from the owner either way.
			if(IsEditingEnabled()) {
				treeList.SettingsEditing.Mode = TreeListEditMode.EditFormAndDisplayNode;
				treeList.SettingsEditing.AllowRecursiveDelete = true;
			}
			treeList.SettingsDataSecurity.AllowEdit = Owner.SettingsEditing.AllowTaskUpdate;
			treeList.SettingsDataSecurity.AllowInsert = Owner.SettingsEditing.AllowTaskInsert;
			treeList.SettingsDataSecurity.AllowDelete = Owner.SettingsEditing.AllowTaskDelete;
		}
		/// <summary>
		/// True only when editing is enabled and at least one of update, insert or delete is
		/// allowed.
		/// </summary>
		protected bool IsEditingEnabled() {
			var settings = this.Owner.SettingsEditing;
			if(!settings.Enabled) return false;
			return settings.AllowTaskUpdate || settings.AllowTaskInsert || settings.AllowTaskDelete;
		}
		/// <summary>
		/// Used when no columns are configured: the title column takes 60% width, and the start and
		/// end columns take 15% each with a fixed date-time display format. Field names come from
		/// the owner's task mappings.
		/// </summary>
		protected List<GanttDataColumn> CreateDefaultGanttColumns() {
			List<GanttDataColumn> columns = new List<GanttDataColumn> {
				new GanttTextColumn() { Width = Unit.Percentage(60.0), MinWidth = 300, FieldName = Owner.Mappings.Task.Title },
				new GanttDateTimeColumn() { Width = Unit.Percentage(15.0), MinWidth = 100, DisplayFormat = "dd/MM/yyyy hh:mm tt", FieldName = Owner.Mappings.Task.Start },
				new GanttDateTimeColumn() { Width = Unit.Percentage(15.0), MinWidth = 100, DisplayFormat = "dd/MM/yyyy hh:mm tt", FieldName = Owner.Mappings.Task.End }
			};
			return columns;
		}
		/// <summary>
		/// Each column is added to the tree list. A data column with a non-empty field name also
		/// registers that name in CustomFields, so every node gets that field's value copied from
		/// its task.
		/// </summary>
		protected void PopulateColumns(GanttTreeList treeList) {
			var columns = Settings.Columns.IsEmpty ? (IEnumerable)CreateDefaultGanttColumns() : Settings.Columns;
			foreach(GanttColumnBase column in columns) {
				treeList.Columns.Add(CreateTreeListColumn(column));
				var dataColumn = column as GanttDataColumn;
				if(dataColumn != null && !String.IsNullOrEmpty(dataColumn.FieldName)) {
					treeList.CustomFields.Add(dataColumn.FieldName);
				}
			}
		}
		/// <summary>
		/// Picks the tree list column kind from the gantt column kind and returns null for anything
		/// that is neither a data nor a command column.
		/// </summary>
		protected TreeListColumn CreateTreeListColumn(GanttColumnBase ganttColumn) {
			var dataColumn = ganttColumn as GanttDataColumn;
			if(dataColumn != null) return CreateTreeListDataColumn(dataColumn);
			var commandColumn = ganttColumn as GanttCommandColumn;
			if(commandColumn != null) return CreateTreeCommandColumn(commandColumn);
			return null;
		}
		/// <summary>
		/// The type checks run in sequence without else, so if a column matches several of them,
		/// the last match wins. A column that matches none falls back to a text column.
		/// </summary>
		protected TreeListDataColumn CreateTreeListDataColumn(GanttDataColumn ganttColumn) {
			TreeListDataColumn column = null;
			if(ganttColumn is GanttCheckColumn) column = new TreeListCheckColumn();
			if(ganttColumn is GanttColorEditColumn) column = new TreeListColorEditColumn();
			if(ganttColumn is GanttDateTimeColumn) column = new TreeListDateTimeColumn();
			if(ganttColumn is GanttProgressBarColumn) column = new TreeListProgressBarColumn();
			if(ganttColumn is GanttSpinEditColumn) column = new TreeListSpinEditColumn();
			if(ganttColumn is GanttTextColumn) column = new TreeListTextColumn();
			if(ganttColumn is GanttTimeEditColumn) column = new TreeListTimeEditColumn();
			if(column == null) column = new TreeListTextColumn();
			AssignDataColumnSettings(column, ganttColumn);
			return column;
		}
		/// <summary>
		/// Copies the common settings, then the edit, new and delete button settings and the header
		/// new-button flag.
		/// </summary>
		protected TreeListCommandColumn CreateTreeCommandColumn(GanttCommandColumn ganttColumn) {
			TreeListCommandColumn column = new TreeListCommandColumn();
			column.Assign(ganttColumn);
			column.EditButton.Assign(ganttColumn.EditButton);
			column.NewButton.Assign(ganttColumn.NewButton);
			column.DeleteButton.Assign(ganttColumn.DeleteButton);
			column.ShowNewButtonInHeader = ganttColumn.ShowNewButtonInHeader;
			return column;
		}
		/// <summary>
		/// Assign copies the shared settings first, and the explicit fields after it are then set
		/// from the gantt column. Date-time columns always show the time section. An empty edit
		/// format takes the display format, or "G" when that is empty too. Color columns turn off
		/// text ellipsis for the column.
		/// </summary>
		void AssignDataColumnSettings(TreeListDataColumn treeListcolumn, GanttDataColumn ganttColumn) {
			treeListcolumn.Assign(ganttColumn);
			treeListcolumn.FieldName = ganttColumn.FieldName;
			treeListcolumn.MinWidth = ganttColumn.MinWidth;
			treeListcolumn.SortIndex = ganttColumn.SortIndex;
			treeListcolumn.SortOrder = ganttColumn.SortOrder;
			treeListcolumn.AllowSort = ganttColumn.AllowSort;
			treeListcolumn.PropertiesEdit.Assign(ganttColumn.PropertiesEdit);
			var dateNoTimeColumn = treeListcolumn as TreeListDateTimeColumn;
			if(dateNoTimeColumn != null) {
				dateNoTimeColumn.PropertiesDateEdit.TimeSectionProperties.Visible = true;
				if(string.IsNullOrEmpty(dateNoTimeColumn.PropertiesDateEdit.EditFormatString)) {
					dateNoTimeColumn.PropertiesDateEdit.EditFormatString = string.IsNullOrEmpty(dateNoTimeColumn.PropertiesDateEdit.DisplayFormatString) ? "G" : dateNoTimeColumn.PropertiesDateEdit.DisplayFormatString;
				}
			}
			if(treeListcolumn is TreeListColorEditColumn) {
				treeListcolumn.AllowEllipsisInText = DefaultBoolean.False;
			}
		}
		/// <summary>
		/// These names match the "ID" and "ParentID" values that CreateTreeListNodeCore writes into
		/// each node.
		/// </summary>
		protected void InitializeDataSettings(GanttTreeList treeList) {
			treeList.KeyFieldName = "ID";
			treeList.ParentFieldName = "ParentID";
		}
		/// <summary>
		/// Top-level tasks are appended with a null parent, which makes them root nodes. Their
		/// descendants follow depth-first, each under the node of its tree parent.
		/// </summary>
		protected void CreateTreeListNodes(GanttTreeList treeList, GanttTaskTree tree) {
			tree.Root.Children.ForEach(i => this.ProcessTreeItem(treeList, i, null));
		}
		protected void ProcessTreeItem(GanttTreeList treeList, GanttTaskTreeItem item, TreeListNode parentNode) {
			var node = CreateTreeListNodeCore(treeList, item.Task, parentNode);
			item.Children.ForEach(i => ProcessTreeItem(treeList, i, node));
		}
		/// <summary>
		/// The node key is task.ID. The fixed fields are written first, so a custom field with the
		/// same name as one of them overwrites it with GetTaskValue's result.
		/// </summary>
		protected TreeListNode CreateTreeListNodeCore(GanttTreeList treeList, GanttTask task, TreeListNode parentNode) {
			TreeListNode node = treeList.AppendNode(task.ID, parentNode);
			node["ID"] = task.ID;
			node["ParentID"] = task.ParentID;
			node["Title"] = task.Title;
			node["Start"] = task.Start;
			node["End"] = task.End;
			node["Progress"] = task.Progress;
			node["Color"] = task.Color;
			foreach(string fieldName in treeList.CustomFields) {
				node[fieldName] = GetTaskValue(fieldName, task);
			}
			return node;
		}
		/// <summary>
		/// Mapped field names return the matching typed task property, checked in the order key,
		/// parent, start, end, title, progress, so if two mappings share a name the earlier one
		/// wins. Any other name, color included, is read from the task's data item.
		/// </summary>
		protected internal object GetTaskValue(string fieldName, GanttTask task) {
			GanttTaskMappingInfo map = Owner.Mappings.Task;
			if(fieldName == map.Key) return task.ID;
			if(fieldName == map.ParentKey) return task.ParentID;
			if(fieldName == map.Start) return task.Start;
			if(fieldName == map.End) return task.End;
			if(fieldName == map.Title) return task.Title;
			if(fieldName == map.Progress) return task.Progress;
			return task.DataItem.GetValue(fieldName, true);
		}
		/// <summary>
		/// Set only in the constructor.
		/// </summary>
		protected ASPxGantt Owner { get; private set; }
	}
}
namespace DevExpress.Web.ASPxGantt.Internal {
	using DevExpress.Utils;
	using DevExpress.Web.ASPxTreeList;
	using DevExpress.Web.Internal;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Web.ASPxTreeList.Internal;
	using System.Runtime.Versioning;
	using DevExpress.Web.FormLayout.Internal;
	using System.ComponentModel;
	using DevExpress.Web.Rendering;
	/// <summary>
	/// Root div of the gantt. It holds the optional toolbar, the main container with the tree list,
	/// separator and chart divs, a dialog popup and a popup menu.
	/// </summary>
	public class GanttControl : ASPxInternalWebControl {
		public GanttControl(GanttRenderHelper helper) {
			RenderHelper = helper;
		}
		protected GanttRenderHelper RenderHelper { get; private set; }
		protected ASPxGantt Gantt {
			get { return RenderHelper.Gantt; }
		}
		protected WebControl ToolbarContainer { get; set; }
		protected WebControl MainContainer { get; set; }
		protected internal GanttTreeList TreeList { get; set; }
		protected WebControl TreeListContainer { get; set; }
		protected WebControl SeparatorContainer { get; set; }
		protected WebControl ChartContainer { get; set; }
		protected ASPxPopupControl DialogControl { get; private set; }
		protected GanttPopupMenuControl PopupMenu { get; private set; }
		protected override bool HasRootTag() { return true; }
		protected override HtmlTextWriterTag TagKey {
			get { return HtmlTextWriterTag.Div; }
		}
		/// <summary>
		/// The gantt's control style is applied first, then its attributes, then the render
		/// helper's attributes and style, and finally the system class name.
		/// </summary>
		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			Gantt.GetControlStyle().AssignToControl(this, true);
			RenderUtils.AssignAttributes(Gantt, this);
			RenderHelper.AssignMainControlAttributes(this);
			RenderHelper.AssignMainControlStyle(this);
			RenderUtils.AppendDefaultDXClassName(this, "dxgtControlSys");
		}
		/// <summary>
		/// With no task-list width set, both panes get 50%; otherwise only the left pane's width is
		/// set and the right pane's width is left unset.
		/// </summary>
		protected virtual void SetContainersWidth(WebControl left, WebControl right) {
			if(Gantt.SettingsTaskList.Width.IsEmpty) {
				left.Width = System.Web.UI.WebControls.Unit.Percentage(50); 
				right.Width = System.Web.UI.WebControls.Unit.Percentage(50); 
			}
			else left.Width = Gantt.SettingsTaskList.Width;
		}
		/// <summary>
		/// Containers are created first because the creators below add into them, and widths are
		/// set last, once both panes exist. ToolbarContainer stays null when the toolbar is hidden;
		/// CreateToolbar checks the same setting, so it never uses the null container.
		/// </summary>
		protected override void CreateControlHierarchy() {
			base.CreateControlHierarchy();
			CreateControlContainers();
			CreateToolbar(ToolbarContainer);
			CreateTreeList(TreeListContainer);
			CreateSeparator(SeparatorContainer);
			CreateDialogControl();
			CreatePopupMenu();
			SetContainersWidth(TreeListContainer, ChartContainer);
		}
		/// <summary>
		/// Drops the layout div references so that the next hierarchy build creates new ones.
		/// </summary>
		protected override void ClearControlFields() {
			base.ClearControlFields();
			MainContainer = null;
			TreeListContainer = null;
			SeparatorContainer = null;
			ChartContainer = null;
		}
		/// <summary>
		/// Markup order: the optional toolbar div, where right alignment adds an extra class, then
		/// the main div holding the tree list, separator and chart divs in that order.
		/// </summary>
		protected virtual void CreateControlContainers() {
			if(Gantt.SettingsToolbar.Visible) {
				this.ToolbarContainer = RenderUtils.CreateDiv(RenderHelper.GetGanttMenuContainerClassName());
				if(Gantt.SettingsToolbar.Alignment == GanttToolbarAlignment.Right) { 
					this.ToolbarContainer.CssClass += " dxgtGMCRight";
				}
				this.Controls.Add(ToolbarContainer);
			}
			this.MainContainer = RenderUtils.CreateDiv(RenderHelper.GetGanttContainerClassName());
			this.Controls.Add(MainContainer);
			this.TreeListContainer = RenderUtils.CreateDiv(RenderHelper.GetGanttTreeListContainerClassName());
			MainContainer.Controls.Add(TreeListContainer);
			this.SeparatorContainer = RenderUtils.CreateDiv(RenderHelper.GetGanttSeparatorContainerClassName());
			MainContainer.Controls.Add(SeparatorContainer);
			this.ChartContainer = RenderUtils.CreateDiv(RenderHelper.GetGanttChartContainerClassName());
			MainContainer.Controls.Add(ChartContainer);
		}
		/// <summary>
		/// This visibility check must match the one in CreateControlContainers, otherwise container
		/// would be null here.
		/// </summary>
		protected virtual void CreateToolbar(WebControl container) {
			if(Gantt.SettingsToolbar.Visible) {
				var toolbar = new GanttToolbar(Gantt);
				container.Controls.Add(toolbar);
			}
		}
		protected virtual void CreateTreeList(WebControl container) {
			this.TreeList = RenderHelper.CreateTreeList();
			container.Controls.Add(TreeList);
		}
		/// <summary>
		/// The separator is a wrapper div containing a bar div with three empty child divs.
		/// </summary>
		protected virtual void CreateSeparator(WebControl container) {
			var div = RenderUtils.CreateDiv(RenderHelper.GetGanttSeparatorDivClassName()); 
			container.Controls.Add(div);
			var sep = RenderUtils.CreateDiv(RenderHelper.GetGanttSeparatorBarClassName()); 
			div.Controls.Add(sep);
			sep.Controls.Add(RenderUtils.CreateDiv());
			sep.Controls.Add(RenderUtils.CreateDiv());
			sep.Controls.Add(RenderUtils.CreateDiv());
		}
		/// <summary>
		/// The explicit interface cast requires the gantt to implement the dialog utilities owner
		/// interface, or it throws InvalidCastException.
		/// </summary>
		protected virtual void CreateDialogControl() {
			this.DialogControl = ((DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtilsOwner)Gantt).GetDialogUtils().ControlProvider.CreateControl<ASPxPopupControl>();
			this.Controls.Add(DialogControl);
		}
		protected virtual void CreatePopupMenu() {
			PopupMenu = CreatePopupMenuControl();
			this.Controls.Add(PopupMenu);
		}
		/// <summary>
		/// Factory hook so that subclasses can supply a different popup menu.
		/// </summary>
		protected virtual GanttPopupMenuControl CreatePopupMenuControl() {
			return new GanttPopupMenuControl(Gantt);
		}
	}
	/// <summary>
	/// Design-time preview that draws a static sample table instead of live data.
	/// </summary>
	public class GanttControlDesignTime : GanttControl {
		public GanttControlDesignTime(GanttRenderHelper helper) : base(helper) { }
		/// <summary>
		/// Base is not called. It builds a full-size table with a title row 50px high and a main
		/// row. The left cell holds three sample task rows, and the right cell holds three task
		/// bars whose labels depend on the view settings.
		/// </summary>
		protected override void CreateControlHierarchy() {
			if(Gantt.SettingsToolbar.Visible)
				this.Controls.Add(new GanttToolbar(Gantt));
			InternalTable table = RenderUtils.CreateTable(true);
			table.BorderCollapse = BorderCollapse.Separate;
			table.Height = Unit.Percentage(100.0);
			table.Width = Unit.Percentage(100.0);
			this.Controls.Add(table);
			TableRow titlesRow = RenderUtils.CreateTableRow();
			table.Controls.Add(titlesRow);
			TableCell titleTreeListCell = RenderUtils.CreateTableCell();
			TableCell titleChartContainerCell = RenderUtils.CreateTableCell();
			titleTreeListCell.CssClass = "dx-gantt-si dxgntExternalTD_DT";
			titleChartContainerCell.CssClass = "dx-gantt-si dxgntExternalTD_DT";
			titleTreeListCell.Height = Unit.Pixel(50);
			titlesRow.Controls.Add(titleTreeListCell);
			titlesRow.Controls.Add(titleChartContainerCell);
			SetContainersWidth(titleTreeListCell, titleChartContainerCell);
			TableRow mainRow = RenderUtils.CreateTableRow();
			table.Controls.Add(mainRow);
			TableCell treeListContainerCell = RenderUtils.CreateTableCell();
			TableCell chartContainerCell = RenderUtils.CreateTableCell();
			treeListContainerCell.CssClass = "dxgntExternalTD_DT";
			chartContainerCell.CssClass = "dxgntExternalTD_DT";
			treeListContainerCell.VerticalAlign = VerticalAlign.Top;
			chartContainerCell.VerticalAlign = VerticalAlign.Top;
			mainRow.Controls.Add(treeListContainerCell);
			mainRow.Controls.Add(chartContainerCell);
			InternalTable treeTable = RenderUtils.CreateTable(false);
			treeTable.Width = Unit.Percentage(100);
			treeTable.CssClass = "dxgntTableDT";
			treeListContainerCell.Controls.Add(treeTable);
			for(int i = 0; i < 3; i++) {
				TableRow taskRow = RenderUtils.CreateTableRow();
				treeTable.Controls.Add(taskRow);
				TableCell taskCell = RenderUtils.CreateTableCell();
				taskCell.Text = "Task " + (i + 1).ToString();
				taskRow.Controls.Add(taskCell);
			}
			InternalTable chartTable = RenderUtils.CreateTable(false);
			chartTable.Width = Unit.Percentage(100);
			chartTable.CssClass = "dxgntTableDT";
			chartContainerCell.Controls.Add(chartTable);
			chartContainerCell.Controls.Add(chartTable); 
			for(int i = 0; i < 3; i++) {
				TableRow row = RenderUtils.CreateTableRow();
				chartTable.Controls.Add(row);
				TableCell progressCell = RenderUtils.CreateTableCell();
				// Each bar is indented 100px more than the one before it: i = 0 gives 50px, 1
				// gives 150px and 2 gives 250px.
				progressCell.Style.Add("padding-left", ((i) * 100 + 50).ToString() + "px");
				WebControl mainInstance = RenderUtils.CreateDiv("dx-gantt-task");
				progressCell.Controls.Add(mainInstance);
				if(Gantt.SettingsGanttView.TaskTitlePosition != GanttTaskTitlePosition.None) {
					WebControl titleInstance = RenderUtils.CreateDiv();
					Label label = RenderUtils.CreateLabel();
					label.Text = "Task " + (i + 1).ToString();
					titleInstance.Controls.Add(label);
					// Inside uses the inside-title class; any other non-None position uses the
					// outside one.
					string posPostfix = Gantt.SettingsGanttView.TaskTitlePosition == GanttTaskTitlePosition.Inside ? "dx-gantt-titleIn" : "dx-gantt-titleOut";
					titleInstance.CssClass = "dx-gantt-taskTitle " + posPostfix;
					mainInstance.Controls.Add(titleInstance);
				}
				if(Gantt.SettingsGanttView.ShowResources) {
					WebControl resInstance = RenderUtils.CreateDiv();
					resInstance.CssClass = "dx-gantt-taskRes";
					Label label = RenderUtils.CreateLabel();
					label.Text = "Resource " + (i + 1).ToString();
					resInstance.Controls.Add(label);
					progressCell.Controls.Add(resInstance);
				}
				row.Controls.Add(progressCell);
			}
		}
		/// <summary>
		/// The design-time preview has no dialog and no popup menu.
		/// </summary>
		protected override void CreateDialogControl() { }
		protected override void CreatePopupMenu() { }
	}
	[ToolboxItem(false)]
	public class GanttDialogControl : ASPxPopupControl {
		public GanttDialogControl() : base(null) { } 
		public ASPxGantt Gantt { get; set; }
		/// <summary>
		/// Window state loading is always refused by returning false.
		/// </summary>
		protected override bool LoadWindowsState(string state) { return false; }
		protected override StylesBase CreateStyles() {
			return new GanttDialogFormStyles(this);
		}
		protected override void PrepareControlHierarchy() {
			base.PrepareControlHierarchy();
			RenderUtils.AppendDefaultDXClassName(this, "dxgtDialog");
		}
	}
	[ToolboxItem(false)]
	public class GanttToolbar : ASPxMenu {
		protected ASPxGantt Gantt { get; private set; }
		protected GanttToolbarSettings Settings { get { return Gantt.SettingsToolbar; } }
		public GanttToolbar(ASPxGantt gantt) {
			this.ID = "GTM";
			this.ParentSkinOwner = gantt;
			Gantt = gantt;
			EnableClientSideAPI = true;
			ShowAsToolbar = true;
			AutoSeparators = AutoSeparatorMode.EndOfGroup;
			// Only Justify alignment stretches the toolbar to full width.
			if(Settings.Alignment == GanttToolbarAlignment.Justify)
				this.Width = Unit.Percentage(100.0);
			SettingsAdaptivity.Enabled = true;
			SettingsAdaptivity.EnableAutoHideRootItems = true;
			SettingsAdaptivity.EnableCollapseRootItemsToIcons = true;
		}
		protected override void PrepareControlHierarchy() {
			// These named dark themes get the dark menu class, which is added before the base
			// preparation runs.
			if(Gantt.Theme == "BlackGlass" || Gantt.Theme == "Office2010Black" || Gantt.Theme == "RedWine" || Gantt.Theme == "PlasticBlue")
				RenderUtils.AppendDefaultDXClassName(this, "dxm-dark");
			base.PrepareControlHierarchy();
		}
		protected override void CreateControlHierarchy() {
			// Items are built only while the menu is empty. The settings' items get defaults when
			// they are empty, images are set on those settings items, and then they are copied
			// into the menu, so the copies carry the images.
			if(Items.IsEmpty) {
				if(Settings.Items.IsEmpty)
					Settings.Items.CreateDefaultItems();
				CreateDefaultItemsImages();
				Items.Assign(Settings.Items);
			}
			base.CreateControlHierarchy();
		}
		void CreateDefaultItemsImages() {
			var imagesHelper = new GanttImagesHelper(this);
			CreateDefaultItemsImagesCore(Settings.Items, imagesHelper);
		}
		/// <summary>
		/// Walks submenus recursively; only GanttDefaultToolbarItem entries receive images, and
		/// custom items are left as they are.
		/// </summary>
		void CreateDefaultItemsImagesCore(DevExpress.Web.MenuItemCollection items, GanttImagesHelper imagesHelper) {
			foreach(DevExpress.Web.MenuItem item in items) {
				var defaultItem = item as GanttDefaultToolbarItem;
				if(defaultItem != null) defaultItem.SetImage(imagesHelper);
				if(!item.Items.IsEmpty)
					CreateDefaultItemsImagesCore(item.Items, imagesHelper);
			}
		}
		protected override bool HasContent() { return true; }
	}
}
