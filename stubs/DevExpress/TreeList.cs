// Stand-in for the DevExpress grid helpers and the ASPxTreeList control that 005's columns belong
// to: written from the callers, only the members they use. The tree list holds its nodes with their
// field values and renders them as a plain table (a header row of column captions, one row per node).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.Internal;

namespace DevExpress.Web
{
    public class ASPxGridEditorCreateEventArgs : EventArgs { }
    public class ASPxGridEditorEventArgs : EventArgs { }
    public class GridOnClickRowFilterEventArgs : EventArgs { }

    public class GridAutoFilterEventArgs : EventArgs
    {
        public GridAutoFilterEventArgs(CriteriaOperator criteria, GridViewAutoFilterEventKind kind, string value)
        {
            Criteria = criteria;
            Kind = kind;
            Value = value;
        }

        public CriteriaOperator Criteria { get; set; }
        public GridViewAutoFilterEventKind Kind { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>A column's filter: the typed value compared with a column value.</summary>
    public class ColumnFilterCriteria : CriteriaOperator
    {
        public ColumnFilterCriteria(string fieldName, object value)
        {
            FieldName = fieldName;
            Value = value;
        }

        public string FieldName { get; private set; }
        public object Value { get; private set; }

        public override string ToString() { return "[" + FieldName + "] = " + Convert.ToString(Value, CultureInfo.InvariantCulture); }
    }

    public class GridColumnDateRangeCalendarSettings : PropertiesBase { }
    public class GridColumnDateRangePeriodsSettings : PropertiesBase { }
    public class GridColumnDateRangePickerSettings : PropertiesBase { }

    public class GridDataColumnHeaderFilterSettings : PropertiesBase
    {
        private GridColumnDateRangeCalendarSettings m_calendar;
        private GridColumnDateRangePeriodsSettings m_periods;
        private GridColumnDateRangePickerSettings m_picker;

        public GridDataColumnHeaderFilterSettings(IDataColumnAdapter columnAdapter) { }

        public GridColumnDateRangeCalendarSettings DateRangeCalendarSettings { get { return m_calendar ?? (m_calendar = CreateCalendarSettings()); } }
        public GridColumnDateRangePeriodsSettings DateRangePeriodsSettings { get { return m_periods ?? (m_periods = CreateDateRangePeriodsSettings()); } }
        public GridColumnDateRangePickerSettings DateRangePickerSettings { get { return m_picker ?? (m_picker = CreateDateRangePickerSettings()); } }

        protected virtual GridColumnDateRangeCalendarSettings CreateCalendarSettings() { return new GridColumnDateRangeCalendarSettings(); }
        protected virtual GridColumnDateRangePeriodsSettings CreateDateRangePeriodsSettings() { return new GridColumnDateRangePeriodsSettings(); }
        protected virtual GridColumnDateRangePickerSettings CreateDateRangePickerSettings() { return new GridColumnDateRangePickerSettings(); }
    }

    public class GridToolbarItem : MenuItem
    {
        protected override MenuItemCollection CreateItems() { return new GridToolbarItemCollection(this); }
    }

    public class GridToolbarItemCollection : MenuItemCollection
    {
        public GridToolbarItemCollection() { }
        public GridToolbarItemCollection(GridToolbarItem menuItem) : base(menuItem) { }
    }

    public class GridToolbar : CollectionItem
    {
        private GridToolbarItem m_root;

        public string Name { get { return GetStringProperty("Name", ""); } set { SetStringProperty("Name", "", value); } }
        public GridToolbarItemCollection Items { get { return (GridToolbarItemCollection)(m_root ?? (m_root = CreateRootItem())).Items; } }

        protected virtual GridToolbarItem CreateRootItem() { return new GridToolbarItem(); }
    }

    public class GridToolbarCollection : Collection
    {
        public GridToolbarCollection(IWebControlObject owner) : base(owner) { }

        public GridToolbar this[int index] { get { return (GridToolbar)GetItem(index); } }

        public GridToolbar FindByName(string name)
        {
            foreach (GridToolbar toolbar in this)
                if (toolbar.Name == name)
                    return toolbar;
            return null;
        }
    }

    /// <summary>A column entry of the search panel: its field name.</summary>
    public class SearchPanelColumnInfoWrapperBase
    {
        public SearchPanelColumnInfoWrapperBase(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; private set; }
    }

    /// <summary>The filter row of a grid-like control: per column, the typed filter values.</summary>
    public abstract class GridAutoFilterHelper
    {
        protected GridAutoFilterHelper(ASPxWebControl owner) { Owner = owner; }

        public ASPxWebControl Owner { get; private set; }

        protected abstract bool AllowMultiColumnAutoFilter { get; }
        protected abstract bool ShowFilterRowMenu { get; }
        protected abstract CreateEditControlArgs CreateCreateEditControlArgs(object value, Type dataType, EditorInplaceMode mode);
        protected abstract GridAutoFilterEventArgs CreateCriteriaArgs(IWebGridDataColumnBase column, CriteriaOperator criteria, string value, GridViewAutoFilterEventKind kind);
        protected abstract ASPxGridEditorCreateEventArgs CreateEditorCreateArgs(IWebGridDataColumnBase column, EditPropertiesBase prop, object value);
        protected abstract ASPxGridEditorEventArgs CreateEditorEventArgs(IWebGridDataColumnBase column, ASPxEditBase editor, object value);
        protected abstract GridOnClickRowFilterEventArgs CreateOnClickRowFilterArgs(GridViewAutoFilterEventKind editKind);
        protected abstract EditPropertiesBase CreatePropertiesByDataType(Type type);
        protected abstract IWebGridDataColumnBase FindVisibleDataColumn(string fieldName);
        protected abstract string GetFilterOnChangedFunction();
        protected abstract string GetFilterOnKeyPressFunction();
        protected abstract string GetFilterOnSpecKeyPressFunction();
        protected abstract string GetFilterOnUserInputFunction();
        protected abstract string GetHeaderCaption(IWebGridDataColumnBase column);
        protected abstract void RaiseAutoFilterEditorCreate(ASPxGridEditorCreateEventArgs args);
        protected abstract void RaiseAutoFilterEditorInitialize(ASPxGridEditorEventArgs args);
        protected abstract void RaiseProcessColumnAutoFilter(GridAutoFilterEventArgs e);
        protected abstract void RaiseProcessOnClickRowFilter(GridOnClickRowFilterEventArgs args);

        protected internal virtual object ConvertValue(string fieldName, object value) { return value; }

        /// <summary>One criterion per column with filter text: the text converted to the field's type, handed to the page's handler first.</summary>
        public Dictionary<string, CriteriaOperator> CreateMultiColumnAutoFilter(Dictionary<IWebGridDataColumnBase, string> values)
        {
            Dictionary<string, CriteriaOperator> result = new Dictionary<string, CriteriaOperator>();
            foreach (KeyValuePair<IWebGridDataColumnBase, string> pair in values)
            {
                if (string.IsNullOrEmpty(pair.Value))
                    continue;
                CriteriaOperator criteria = new ColumnFilterCriteria(pair.Key.FieldName, ConvertValue(pair.Key.FieldName, pair.Value));
                GridAutoFilterEventArgs args = CreateCriteriaArgs(pair.Key, criteria, pair.Value, GridViewAutoFilterEventKind.CreateCriteria);
                RaiseProcessColumnAutoFilter(args);
                if (args.Criteria != null)
                    result[pair.Key.FieldName] = args.Criteria;
            }
            return result;
        }

        /// <summary>One entry per visible data column of the owner.</summary>
        protected virtual ICollection CreateSearchPanelColumnInfoList()
        {
            ASPxTreeList.ASPxTreeList treeList = Owner as ASPxTreeList.ASPxTreeList;
            List<SearchPanelColumnInfoWrapperBase> list = new List<SearchPanelColumnInfoWrapperBase>();
            if (treeList != null)
                foreach (ASPxTreeList.TreeListDataColumn column in treeList.RenderHelper.AllDataColumns.Where(c => c.Visible))
                    list.Add(new SearchPanelColumnInfoWrapperBase(column.FieldName));
            return list;
        }

        /// <summary>The search panel's entries.</summary>
        public ICollection GetSearchPanelColumnInfoList() { return CreateSearchPanelColumnInfoList(); }
    }
}

namespace DevExpress.Web.ASPxTreeList
{
    public enum TreeListColumnEditCaptionLocation { None, Near, Top }
    public enum TreeListCommandColumnButtonType { Edit, New, Delete, Update, Cancel, Recover, ApplyFilter, ClearFilter }
    public enum TreeListCustomButtonVisibility { Hidden, EditableNode, BrowsableNode }
    public enum TreeListEditMode { Inline, EditForm, EditFormAndDisplayNode }

    public class TreeListSettings
    {
        public GridLines GridLines { get; set; }
        public ScrollBarMode HorizontalScrollBarMode { get; set; }
        public bool ShowFilterRowMenu { get; set; }
        public bool ShowFilterRow { get; set; }
        public bool SuppressOuterGridLines { get; set; }
        public ScrollBarMode VerticalScrollBarMode { get; set; }
    }

    public class TreeListSettingsBehavior
    {
        public bool AllowEllipsisInText { get; set; }
        public bool AllowFocusedNode { get; set; }
        /// <summary>
        /// AllowSort defaults to false here and is never consulted. Column SortOrder sorts siblings
        /// either way. In DevExpress this setting defaults to true.
        /// </summary>
        public bool AllowSort { get; set; }
        public bool AutoExpandAllNodes { get; set; }
    }

    /// <summary>
    /// AllowDelete, AllowEdit and AllowInsert default to false in this stub and nothing here checks
    /// them. In DevExpress all three default to true.
    /// </summary>
    public class TreeListSettingsDataSecurity
    {
        public bool AllowDelete { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowInsert { get; set; }
    }

    public class TreeListSettingsEditing
    {
        public bool AllowRecursiveDelete { get; set; }
        public TreeListEditMode Mode { get; set; }
    }

    public class TreeListSettingsResizing
    {
        public ColumnResizeMode ColumnResizeMode { get; set; }
        public ResizingMode Visualization { get; set; }
    }

    /// <summary>A node: its key, parent, children and field values.</summary>
    public class TreeListNode
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        internal TreeListNode(string key, TreeListNode parent)
        {
            Key = key;
            ParentNode = parent;
        }

        public string Key { get; private set; }
        public TreeListNode ParentNode { get; private set; }
        public List<TreeListNode> ChildNodes { get; } = new List<TreeListNode>();
        /// <summary>
        /// New nodes start expanded in this stub, so every level is walked and rendered at once,
        /// and SettingsBehavior.AutoExpandAllNodes is read by nothing here. In DevExpress a node
        /// starts collapsed unless that setting or the page's code expands it.
        /// </summary>
        public bool Expanded { get; set; } = true;
        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }

        public object this[string fieldName]
        {
            get { object value; return m_values.TryGetValue(fieldName, out value) ? value : null; }
            set { m_values[fieldName] = value; }
        }

        internal IEnumerable<string> FieldNames { get { return m_values.Keys; } }

        public static string PrepareKey(object key) { return key == null ? "" : Convert.ToString(key, CultureInfo.InvariantCulture); }
    }

    public abstract class TreeListColumn : WebColumnBase
    {
        public bool AutoGenerated { get { return GetBoolProperty("AutoGenerated", false); } set { SetBoolProperty("AutoGenerated", false, value); } }
        public int MinWidth { get { return GetIntProperty("MinWidth", 0); } set { SetIntProperty("MinWidth", 0, value); } }
        public ASPxTreeList TreeList { get { return OwnerControl as ASPxTreeList; } }

        protected internal virtual string GetCaption() { return Caption; }

        protected internal override void OnColumnChanged()
        {
            base.OnColumnChanged();
        }
    }

    /// <summary>A column bound to a node field, with its editor settings, display format and sorting.</summary>
    public class TreeListDataColumn : TreeListColumn, IWebGridDataColumnBase, IDataColumnAdapter
    {
        private EditPropertiesBase m_propertiesEdit;

        public TreeListDataColumn() { }
        public TreeListDataColumn(string fieldName) { FieldName = fieldName; }
        public TreeListDataColumn(string fieldName, string caption) : this(fieldName) { Caption = caption; }

        public string FieldName { get { return GetStringProperty("FieldName", ""); } set { SetStringProperty("FieldName", "", value); } }
        public DefaultBoolean AllowEllipsisInText { get { return GetEnumProperty("AllowEllipsisInText", DefaultBoolean.Default); } set { SetEnumProperty("AllowEllipsisInText", DefaultBoolean.Default, value); } }
        public virtual DefaultBoolean AllowSort { get { return GetEnumProperty("AllowSort", DefaultBoolean.Default); } set { SetEnumProperty("AllowSort", DefaultBoolean.Default, value); } }
        public virtual string DisplayFormat { get { return GetStringProperty("DisplayFormat", ""); } set { SetStringProperty("DisplayFormat", "", value); } }
        public virtual int SortIndex { get { return GetIntProperty("SortIndex", -1); } set { SetIntProperty("SortIndex", -1, value); } }
        public virtual ColumnSortOrder SortOrder { get { return GetEnumProperty("SortOrder", ColumnSortOrder.None); } set { SetEnumProperty("SortOrder", ColumnSortOrder.None, value); } }

        protected internal EditPropertiesBase PropertiesEdit { get { return m_propertiesEdit ?? (m_propertiesEdit = CreateEditProperties()); } }

        protected virtual EditPropertiesBase CreateEditProperties() { return new TextBoxProperties(this); }

        protected internal virtual string GetDisplayFormatString() { return DisplayFormat; }

        protected internal bool IsSorted() { return SortOrder != ColumnSortOrder.None; }

        protected internal override string GetCaption()
        {
            return !string.IsNullOrEmpty(Caption) ? Caption : CommonUtils.SplitPascalCaseString(FieldName);
        }

        public override void Assign(CollectionItem source)
        {
            base.Assign(source);
        }

        public override string ToString() { return GetCaption(); }
    }

    public class ASPxTreeListEditorCreateEventArgs : ASPxGridEditorCreateEventArgs
    {
        public ASPxTreeListEditorCreateEventArgs(TreeListDataColumn column, EditPropertiesBase properties, object value) { Column = column; EditorProperties = properties; Value = value; }
        public TreeListDataColumn Column { get; private set; }
        public EditPropertiesBase EditorProperties { get; set; }
        public object Value { get; set; }
    }

    public class ASPxTreeListEditorEventArgs : ASPxGridEditorEventArgs
    {
        public ASPxTreeListEditorEventArgs(TreeListDataColumn column, ASPxEditBase editor, TreeListNode node, object value) { Column = column; Editor = editor; Node = node; Value = value; }
        public TreeListDataColumn Column { get; private set; }
        public ASPxEditBase Editor { get; private set; }
        public TreeListNode Node { get; private set; }
        public object Value { get; private set; }
    }

    public class ASPxTreeListAutoFilterEventArgs : GridAutoFilterEventArgs
    {
        public ASPxTreeListAutoFilterEventArgs(TreeListDataColumn column, CriteriaOperator criteria, GridViewAutoFilterEventKind kind, string value) : base(criteria, kind, value) { Column = column; }
        public TreeListDataColumn Column { get; private set; }
    }

    public class ASPxTreeListOnClickRowFilterEventArgs : GridOnClickRowFilterEventArgs
    {
        public ASPxTreeListOnClickRowFilterEventArgs(GridViewAutoFilterEventKind kind) { Kind = kind; }
        public GridViewAutoFilterEventKind Kind { get; private set; }
    }

    public class SearchPanelPreviewColumnInfoWrapper : SearchPanelColumnInfoWrapperBase
    {
        public SearchPanelPreviewColumnInfoWrapper(ASPxTreeList treeList) : base(TreeListFilterHelper.PreviewUnboundColumnName) { }
    }

    public class TreeListToolbarItem : GridToolbarItem
    {
        public TreeListToolbarItem() { }
        public TreeListToolbarItem(GridToolbar toolbar) { }
        protected override MenuItemCollection CreateItems() { return new TreeListToolbarItemCollection(this); }
    }

    /// <summary>A tree of nodes with field values, shown as a table: a header row of captions, then the nodes depth first.</summary>
    public class ASPxTreeList : ASPxDataWebControl, IWebColumnsOwner
    {
        private readonly TreeListColumnCollection m_columns;
        private readonly List<TreeListNode> m_rootNodes = new List<TreeListNode>();
        private readonly TreeListSettings m_settings = new TreeListSettings();
        private readonly TreeListSettingsBehavior m_behavior = new TreeListSettingsBehavior();
        private readonly TreeListSettingsDataSecurity m_dataSecurity = new TreeListSettingsDataSecurity();
        private readonly TreeListSettingsEditing m_editing = new TreeListSettingsEditing();
        private readonly TreeListSettingsResizing m_resizing = new TreeListSettingsResizing();
        private TreeListRenderHelper m_renderHelper;
        private TreeListDataHelper m_dataHelper;
        private Table m_dataTable;

        public ASPxTreeList()
        {
            m_columns = new TreeListColumnCollection(this);
            AutoGenerateColumns = true;
        }

        public event EventHandler<ASPxTreeListEditorCreateEventArgs> AutoFilterCellEditorCreate;
        public event EventHandler<ASPxTreeListEditorEventArgs> AutoFilterCellEditorInitialize;
        public event EventHandler<ASPxTreeListAutoFilterEventArgs> ProcessColumnAutoFilter;
        public event EventHandler<ASPxTreeListOnClickRowFilterEventArgs> ProcessOnClickRowFilter;

        public bool AutoGenerateColumns { get; set; }
        public TreeListColumnCollection Columns { get { return m_columns; } }
        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        public ImagesBase Images { get { return ImagesInternal; } }
        public ImagesBase ImagesEditors { get { return ImagesInternal; } }
        public StylesBase StylesEditors { get { return StylesInternal; } }
        public TreeListSettings Settings { get { return m_settings; } }
        public TreeListSettingsBehavior SettingsBehavior { get { return m_behavior; } }
        public TreeListSettingsDataSecurity SettingsDataSecurity { get { return m_dataSecurity; } }
        public TreeListSettingsEditing SettingsEditing { get { return m_editing; } }
        public TreeListSettingsResizing SettingsResizing { get { return m_resizing; } }
        public IList<TreeListNode> RootNodes { get { return m_rootNodes; } }

        protected internal TreeListRenderHelper RenderHelper { get { return m_renderHelper ?? (m_renderHelper = CreateRenderHelper()); } }
        protected internal TreeListDataHelper TreeDataHelper { get { return m_dataHelper ?? (m_dataHelper = new TreeListDataHelper(this)); } }

        protected virtual TreeListRenderHelper CreateRenderHelper() { return new TreeListRenderHelper(this); }
        protected internal virtual bool IsPartialCallbackPossible() { return true; }
        protected internal virtual bool IsDataCacheEnabled() { return true; }
        protected internal virtual void AddExtraClientCallbackInfo(IDictionary properties) { }
        /// <summary>
        /// The postback argument is dropped in this stub. DevExpress's tree list acts on its
        /// postbacks, such as expanding, collapsing or editing nodes.
        /// </summary>
        protected virtual void RaisePostBackEventCore(string arg) { }
        protected override string GetClientObjectClassName() { return "ASPxClientTreeList"; }

        protected override void RaisePostBackEvent(string eventArgument) { RaisePostBackEventCore(eventArgument); }

        public TreeListNode AppendNode(object key, TreeListNode parentNode)
        {
            TreeListNode node = new TreeListNode(TreeListNode.PrepareKey(key), parentNode);
            if (parentNode == null)
                m_rootNodes.Add(node);
            else
                parentNode.ChildNodes.Add(node);
            return node;
        }

        internal T GetClientState<T>(string key) { return GetClientObjectStateValue<T>(key); }

        public TreeListNode FindNodeByKeyValue(string key) { return CreateNodeIterator(false).All.FirstOrDefault(n => n.Key == key); }

        protected internal TreeListNodeIterator CreateNodeIterator(bool visibleOnly)
        {
            List<TreeListDataColumn> sortedColumns = RenderHelper.AllDataColumns.Where(c => c.IsSorted()).OrderBy(c => c.SortIndex).ToList();
            return new TreeListNodeIterator(m_rootNodes, visibleOnly, nodes => SortSiblings(nodes, sortedColumns));
        }

        /// <summary>Sibling nodes ordered by the sorted data columns (in SortIndex order), else in the order they were added.</summary>
        private static IEnumerable<TreeListNode> SortSiblings(IEnumerable<TreeListNode> nodes, List<TreeListDataColumn> sortedColumns)
        {
            IOrderedEnumerable<TreeListNode> sorted = null;
            foreach (TreeListDataColumn column in sortedColumns)
            {
                Func<TreeListNode, object> value = n => n[column.FieldName] is DBNull ? null : n[column.FieldName];
                bool descending = column.SortOrder == ColumnSortOrder.Descending;
                if (sorted == null)
                    sorted = descending ? nodes.OrderByDescending(value, Comparer<object>.Default) : nodes.OrderBy(value, Comparer<object>.Default);
                else
                    sorted = descending ? sorted.ThenByDescending(value, Comparer<object>.Default) : sorted.ThenBy(value, Comparer<object>.Default);
            }
            return sorted ?? nodes;
        }

        protected internal IWebGridDataColumnBase FindVisibleDataColumn(string fieldName)
        {
            return RenderHelper.AllDataColumns.FirstOrDefault(c => c.Visible && c.FieldName == fieldName);
        }

        protected internal Table GetDataTable()
        {
            if (m_dataTable == null)
                m_dataTable = RenderHelper.CreateDataTable();
            return m_dataTable;
        }

        void IWebColumnsOwner.OnColumnCollectionChanged() { m_dataTable = null; }

        protected internal void RaiseAutoFilterEditorCreate(ASPxTreeListEditorCreateEventArgs e) { AutoFilterCellEditorCreate?.Invoke(this, e); }
        protected internal void RaiseAutoFilterEditorInitialize(ASPxTreeListEditorEventArgs e) { AutoFilterCellEditorInitialize?.Invoke(this, e); }
        protected internal void RaiseProcessColumnAutoFilter(ASPxTreeListAutoFilterEventArgs e) { ProcessColumnAutoFilter?.Invoke(this, e); }
        protected internal void RaiseProcessOnClickRowFilter(ASPxTreeListOnClickRowFilterEventArgs e) { ProcessOnClickRowFilter?.Invoke(this, e); }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            m_dataTable = null;
            GetDataTable().RenderControl(writer);
        }

        protected override void GetCreateClientObjectProperties(IDictionary properties)
        {
            base.GetCreateClientObjectProperties(properties);
            properties["keyFieldName"] = KeyFieldName;
            properties["parentFieldName"] = ParentFieldName;
            AddExtraClientCallbackInfo(properties);
        }
    }
}

namespace DevExpress.Web.ASPxTreeList.Internal
{
    using DevExpress.Web.ASPxTreeList;

    public class TreeListDataRow : TableRow
    {
        public TreeListDataRow(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; private set; }
    }

    public class TreeListErrorRow : TreeListDataRow { public TreeListErrorRow() : base(null) { } }
    public class TreeListBatchEditEtalonDataRow : TreeListDataRow { public TreeListBatchEditEtalonDataRow() : base(null) { } }

    public class TreeListRowInfo
    {
        public TreeListRowInfo(TreeListNode node)
        {
            Node = node;
            for (int i = 0; i < (node == null ? 0 : node.Level); i++)
                Indents.Add(i);
        }

        public TreeListNode Node { get; private set; }
        public List<int> Indents { get; } = new List<int>();
    }

    public class TreeListNodeIterator
    {
        private readonly IEnumerable<TreeListNode> m_roots;
        private readonly bool m_visibleOnly;
        private readonly Func<IEnumerable<TreeListNode>, IEnumerable<TreeListNode>> m_order;

        public TreeListNodeIterator(IEnumerable<TreeListNode> roots, bool visibleOnly, Func<IEnumerable<TreeListNode>, IEnumerable<TreeListNode>> order)
        {
            m_roots = roots;
            m_visibleOnly = visibleOnly;
            m_order = order;
        }

        /// <summary>Every node depth first, each set of siblings in the given order; with visibleOnly, the children of collapsed nodes are left out.</summary>
        public IEnumerable<TreeListNode> All { get { return Walk(m_roots); } }

        private IEnumerable<TreeListNode> Walk(IEnumerable<TreeListNode> nodes)
        {
            foreach (TreeListNode node in m_order(nodes))
            {
                yield return node;
                if (!m_visibleOnly || node.Expanded)
                    foreach (TreeListNode child in Walk(node.ChildNodes))
                        yield return child;
            }
        }
    }

    /// <summary>Field types and descriptors from the nodes' values, and node expansion.</summary>
    public class TreeListDataHelper
    {
        private readonly ASPxTreeList m_treeList;

        public TreeListDataHelper(ASPxTreeList treeList) { m_treeList = treeList; }

        public int MaxVisibleLevel { get { return m_treeList.CreateNodeIterator(true).All.Select(n => n.Level).DefaultIfEmpty(0).Max(); } }

        public Type GetFieldType(string fieldName)
        {
            object value = m_treeList.CreateNodeIterator(false).All.Select(n => n[fieldName]).FirstOrDefault(v => v != null);
            return value == null ? typeof(object) : value.GetType();
        }

        public PropertyDescriptor FindPropertyDescriptor(string fieldName)
        {
            if (!m_treeList.CreateNodeIterator(false).All.Any(n => n.FieldNames.Contains(fieldName)))
                return null;
            return new NodeFieldDescriptor(fieldName, GetFieldType(fieldName));
        }

        public void SetNodeExpanded(string key, bool expanded)
        {
            TreeListNode node = m_treeList.FindNodeByKeyValue(key);
            if (node != null)
                node.Expanded = expanded;
        }

        private class NodeFieldDescriptor : PropertyDescriptor
        {
            private readonly Type m_type;

            public NodeFieldDescriptor(string name, Type type) : base(name, null) { m_type = type; }

            public override Type ComponentType { get { return typeof(TreeListNode); } }
            public override bool IsReadOnly { get { return false; } }
            public override Type PropertyType { get { return m_type; } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { return ((TreeListNode)component)[Name]; }
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { ((TreeListNode)component)[Name] = value; }
            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }

    /// <summary>Builds the tree list's table and answers the layout questions the renderers ask.</summary>
    public class TreeListRenderHelper
    {
        private List<TreeListNode> m_rows;

        public TreeListRenderHelper(ASPxTreeList treeList) { TreeList = treeList; }

        public ASPxTreeList TreeList { get; private set; }
        public TreeListDataHelper TreeDataHelper { get { return TreeList.TreeDataHelper; } }

        public IEnumerable<TreeListDataColumn> AllDataColumns { get { return TreeList.Columns.OfType<TreeListDataColumn>(); } }
        public TreeListColumn FirstVisibleColumn { get { return VisibleColumns.FirstOrDefault(); } }
        public bool AllowMultiColumnAutoFilter { get { return true; } }
        public bool HorzGridLinesVisible { get { return TreeList.Settings.GridLines == GridLines.Both || TreeList.Settings.GridLines == GridLines.Horizontal; } }
        public bool InplaceAllowEditorSizeRecalc { get { return false; } }
        public bool IsHeaderRowVisible { get { return true; } }
        public bool IsPreviewSearchEnabled { get { return false; } }
        public bool SuppressOuterGridLines { get { return TreeList.Settings.SuppressOuterGridLines; } }

        public virtual bool RequireClientTreeKeyInfo { get { return false; } }
        public virtual bool NeedExactStyleTable { get { return true; } }
        public virtual bool NeedHideVerticalScrollBar { get { return false; } }
        protected virtual bool CanRenderStyleTable { get { return false; } }
        protected virtual bool NeedHorzScrollExtraCel { get { return false; } }
        public virtual bool IsRootHeaderIndentVisible { get { return true; } }
        public virtual int HeaderFirstColumnSpan { get { return TreeDataHelper.MaxVisibleLevel + 1; } }
        public virtual bool IndentCellNeedBorderClassName { get { return false; } }

        public virtual int GetEmptyRowColSpan() { return GetWideDataCellColumnSpan(0); }
        public virtual bool GetDataCellBorderTopVisible(int rowIndex) { return HorzGridLinesVisible; }
        public virtual bool GetDataCellBorderBottomVisible(int rowIndex, bool isAuxRow, bool isLastHtmlRow) { return HorzGridLinesVisible; }
        public virtual bool GetDataCellBorderLeftVisible(int rowIndex, TreeListColumn column) { return column != FirstVisibleColumn; }
        public virtual bool GetIndentCellBorderTopVisible(int rowIndex) { return true; }
        public virtual bool GetIndentCellBorderBottomVisible(int rowIndex) { return true; }

        public int GetWideDataCellColumnSpan(int level) { return VisibleColumns.Count() + TreeDataHelper.MaxVisibleLevel - level; }

        public TreeListRowInfo GetRowInfo(int rowIndex)
        {
            List<TreeListNode> rows = Rows;
            return new TreeListRowInfo(rowIndex >= 0 && rowIndex < rows.Count ? rows[rowIndex] : null);
        }

        public string GetEditorId(TreeListColumn column) { return "DXEditor" + TreeList.Columns.IndexOf(column); }
        public string GetFilterOnChangedFunction() { return "ASPx.TLFilterChanged"; }
        public string GetFilterOnKeyPressFunction() { return "ASPx.TLFilterKeyPress"; }
        public string GetFilterOnSpecKeyPressFunction() { return "ASPx.TLFilterSpecKeyPress"; }
        public string GetFilterOnUserInputFunction() { return "ASPx.TLFilterUserInput"; }

        public EditPropertiesBase CreatePropertiesByDataType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime))
                return new DateEditProperties();
            if (type == typeof(bool))
                return new CheckBoxProperties();
            if (type.IsPrimitive || type == typeof(decimal))
                return new SpinEditProperties();
            return new TextBoxProperties();
        }

        private IEnumerable<TreeListColumn> VisibleColumns
        {
            get { return TreeList.Columns.Cast<TreeListColumn>().Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex); }
        }

        private List<TreeListNode> Rows { get { return m_rows ?? (m_rows = FilterRows(TreeList.CreateNodeIterator(true).All).ToList()); } }

        /// <summary>
        /// The nodes that pass the filter row and the search text the client posted in its state
        /// ("filterRow": field name to text, "searchText"), as handed on to TreeListFilterHelper.
        /// </summary>
        private IEnumerable<TreeListNode> FilterRows(IEnumerable<TreeListNode> nodes)
        {
            Hashtable filterRow = TreeList.GetClientState<Hashtable>("filterRow");
            string searchText = TreeList.GetClientState<string>("searchText");
            if ((filterRow == null || filterRow.Count == 0) && string.IsNullOrEmpty(searchText))
                return nodes;
            List<TreeListNode> all = nodes.ToList();
            TreeListFilterHelper helper = new TreeListFilterHelper(TreeList);
            if (filterRow != null)
            {
                Dictionary<TreeListDataColumn, string> values = AllDataColumns.Where(c => filterRow.ContainsKey(c.FieldName)).ToDictionary(c => c, c => Convert.ToString(filterRow[c.FieldName]));
                foreach (KeyValuePair<string, CriteriaOperator> criteria in helper.CreateMultiColumnAutoFilter(values))
                {
                    ColumnFilterCriteria column = criteria.Value as ColumnFilterCriteria;
                    if (column != null)
                        all = all.Where(n => Matches(n[column.FieldName], column.Value)).ToList();
                }
            }
            if (!string.IsNullOrEmpty(searchText))
            {
                List<string> fields = helper.GetSearchPanelColumnInfoList().OfType<SearchPanelColumnInfoWrapperBase>().Select(w => w.FieldName).ToList();
                all = all.Where(n => fields.Any(f => Convert.ToString(n[f], CultureInfo.CurrentCulture).IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();
            }
            return all;
        }

        private static bool Matches(object value, object filter)
        {
            if (filter == null)
                return true;
            string text = filter as string;
            if (text != null)
                return Convert.ToString(value, CultureInfo.CurrentCulture).StartsWith(text, StringComparison.CurrentCultureIgnoreCase);
            return Equals(value, filter);
        }

        /// <summary>The header row of column captions, then one row per visible node with its formatted field values.</summary>
        internal Table CreateDataTable()
        {
            m_rows = null;
            Table table = new Table { CssClass = "dxtlControl" };
            // The header holds only the column captions. Even with Settings.ShowFilterRow set,
            // this stub draws no filter row, and it draws no indent or expand-button cells, all of
            // which DevExpress renders. Filter values still take effect, because Rows reads them
            // from the client state.
            TableHeaderRow header = new TableHeaderRow();
            foreach (TreeListColumn column in VisibleColumns)
                header.Cells.Add(new TableHeaderCell { Text = System.Web.HttpUtility.HtmlEncode(column.GetCaption()) });
            table.Rows.Add(header);
            foreach (TreeListNode node in Rows)
            {
                TreeListDataRow row = new TreeListDataRow(node);
                row.Attributes["data-key"] = node.Key;
                row.Attributes["data-level"] = node.Level.ToString(CultureInfo.InvariantCulture);
                foreach (TreeListColumn column in VisibleColumns)
                {
                    TreeListDataColumn dataColumn = column as TreeListDataColumn;
                    object value = dataColumn == null ? null : node[dataColumn.FieldName];
                    string format = dataColumn == null ? "" : dataColumn.GetDisplayFormatString();
                    string text = value == null ? "" : string.IsNullOrEmpty(format) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, format.Contains("{0") ? format : "{0:" + format + "}", value);
                    row.Cells.Add(new TableCell { Text = System.Web.HttpUtility.HtmlEncode(text) });
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }

    /// <summary>The callback result that refreshes the tree list: its rendered table and its client properties.</summary>
    public class TreeListDummyCommand
    {
        private readonly ASPxTreeList m_treeList;

        public TreeListDummyCommand(ASPxTreeList treeList) { m_treeList = treeList; }

        public object GetCallbackResult()
        {
            Hashtable properties = new Hashtable();
            m_treeList.AddExtraClientCallbackInfo(properties);
            Hashtable result = new Hashtable();
            result["html"] = RenderUtils.GetRenderResult(m_treeList.GetDataTable());
            foreach (DictionaryEntry entry in properties)
                result[entry.Key] = entry.Value;
            return result;
        }
    }
}
