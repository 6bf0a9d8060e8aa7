/*
 * Adapts the shared grid auto-filter logic to a tree list control, and adds typed toolbar
 * collections for it. The filter helper's overrides build tree-list event-argument objects, and
 * the matching Raise overrides cast those same objects back before handing them to the owner
 * control's events. Editor properties, client-side handler names and visible-column lookup come
 * from the owner's render helper. Filter text is converted into field values through the owner's
 * property descriptors. The toolbar classes narrow the base grid collections to tree-list types by
 * casting the base results.
 */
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
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxTreeList {
    /// <summary>
    /// Binds the generic auto-filter helper to an ASPxTreeList, so the constructor's owner is the
    /// only source of the TreeList and RenderHelper values used below.
    /// </summary>
    public class TreeListFilterHelper : GridAutoFilterHelper {
        public const string PreviewUnboundColumnName = "_DXUnboundPreviewColumn_";
        public TreeListFilterHelper(ASPxTreeList owner)
            : base(owner) {
        }
        /// <summary>
        /// The cast cannot fail for helpers built through the constructor, since it accepts only an
        /// ASPxTreeList.
        /// </summary>
        public ASPxTreeList TreeList { get { return (ASPxTreeList)Owner; } }
        public TreeListRenderHelper RenderHelper { get { return TreeList.RenderHelper; } }
        protected override bool ShowFilterRowMenu { get { return TreeList.Settings.ShowFilterRowMenu; } }
        protected override bool AllowMultiColumnAutoFilter { get { return RenderHelper.AllowMultiColumnAutoFilter; } }
        /// <summary>
        /// Re-keys the map by the base column interface so the inherited builder can take it; the
        /// keys come from a dictionary, so ToDictionary never sees duplicates.
        /// </summary>
        public Dictionary<string, CriteriaOperator> CreateMultiColumnAutoFilter(Dictionary<TreeListDataColumn, string> values) {
            return CreateMultiColumnAutoFilter(values.ToDictionary(item => (IWebGridDataColumnBase)item.Key, item => item.Value));
        }
        protected override ASPxGridEditorCreateEventArgs CreateEditorCreateArgs(IWebGridDataColumnBase column, EditPropertiesBase prop, object value) {
            // The "as" cast yields a null column for any column that is not a TreeListDataColumn,
            // whereas CreateCriteriaArgs uses a direct cast that throws in that case.
            return new ASPxTreeListEditorCreateEventArgs(column as TreeListDataColumn, prop, value);
        }
        protected override ASPxGridEditorEventArgs CreateEditorEventArgs(IWebGridDataColumnBase column, ASPxEditBase editor, object value) {
            return new ASPxTreeListEditorEventArgs(column as TreeListDataColumn, editor, null, value);
        }
        protected override GridAutoFilterEventArgs CreateCriteriaArgs(IWebGridDataColumnBase column, CriteriaOperator criteria, string value, GridViewAutoFilterEventKind kind) {
            return new ASPxTreeListAutoFilterEventArgs((TreeListDataColumn)column, criteria, kind, value);
        }
        protected override GridOnClickRowFilterEventArgs CreateOnClickRowFilterArgs(GridViewAutoFilterEventKind editKind) {
            return new ASPxTreeListOnClickRowFilterEventArgs(editKind);
        }
        protected override CreateEditControlArgs CreateCreateEditControlArgs(object value, Type dataType, EditorInplaceMode mode) {
            return new CreateEditControlArgs(
                value, dataType, TreeList.ImagesEditors, TreeList.StylesEditors, TreeList, mode, RenderHelper.InplaceAllowEditorSizeRecalc);
        }
        /// <summary>
        /// Each Raise override casts the argument produced by the matching Create override above,
        /// so the two must keep returning the same tree-list types or an InvalidCastException
        /// follows.
        /// </summary>
        protected override void RaiseAutoFilterEditorCreate(ASPxGridEditorCreateEventArgs args) {
            TreeList.RaiseAutoFilterEditorCreate((ASPxTreeListEditorCreateEventArgs)args);
        }
        protected override void RaiseAutoFilterEditorInitialize(ASPxGridEditorEventArgs args) {
            TreeList.RaiseAutoFilterEditorInitialize((ASPxTreeListEditorEventArgs)args);
        }
        protected override void RaiseProcessColumnAutoFilter(GridAutoFilterEventArgs e) {
            TreeList.RaiseProcessColumnAutoFilter((ASPxTreeListAutoFilterEventArgs)e);
        }
        protected override void RaiseProcessOnClickRowFilter(GridOnClickRowFilterEventArgs args) {
            TreeList.RaiseProcessOnClickRowFilter((ASPxTreeListOnClickRowFilterEventArgs)args);
        }
        protected override EditPropertiesBase CreatePropertiesByDataType(Type type) {
            return RenderHelper.CreatePropertiesByDataType(type);
        }
        protected override IWebGridDataColumnBase FindVisibleDataColumn(string fieldName) {
            return TreeList.FindVisibleDataColumn(fieldName);
        }
        protected override string GetFilterOnChangedFunction() {
            return RenderHelper.GetFilterOnChangedFunction();
        }
        protected override string GetFilterOnKeyPressFunction() {
            return RenderHelper.GetFilterOnKeyPressFunction();
        }
        protected override string GetFilterOnSpecKeyPressFunction() {
            return RenderHelper.GetFilterOnSpecKeyPressFunction();
        }
        protected override string GetFilterOnUserInputFunction() {
            return RenderHelper.GetFilterOnUserInputFunction();
        }
        protected override string GetHeaderCaption(IWebGridDataColumnBase column) {
            // The caption is whatever the column's ToString returns.
            return column.ToString();
        }
        /// <summary>
        /// Outcomes: a null value returns null; a field with no property descriptor returns null; a
        /// conversion that throws returns the input as it was before conversion, including any
        /// float normalization. For example, text the column converter rejects comes back as that
        /// text rather than failing the filter.
        /// </summary>
        protected internal override object ConvertValue(string fieldName, object value) {
            if(value == null)
                return value;
            // Float-typed fields get their string normalized with the current culture before
            // conversion, so the column converter sees the number format of the page culture.
            if(value is string && DataUtils.IsFloatType(TreeList.TreeDataHelper.GetFieldType(fieldName))) {
                value = DataUtils.FixFloatingPoint((string)value, CultureInfo.CurrentCulture);
            }
            // Runs after the float step, so both the converter and the fallback in the catch see
            // the normalized string.
            var column = CreateDataColumnInfo(fieldName);
            if(column == null)
                return null;
            try {
                return column.ConvertValue(value);
            } catch {
                return value;
            }
        }
        /// <summary>
        /// Calls the column converter without catching, so exceptions reach the caller, unlike
        /// ConvertValue above.
        /// </summary>
        protected virtual object ConvertColumnValue(DataColumnInfo column, object value) {
            return column.ConvertValue(value);
        }
        /// <summary>
        /// Returns null when the owner's data helper finds no property descriptor for the field
        /// name; ConvertValue depends on that null to skip conversion.
        /// </summary>
        protected internal DataColumnInfo CreateDataColumnInfo(string fieldName) {
            var pd = TreeList.TreeDataHelper.FindPropertyDescriptor(fieldName);
            if(pd != null)
                return new DataColumnInfo(pd, true);
            return null;
        }
        protected override ICollection CreateSearchPanelColumnInfoList() {
            // OfType drops base entries that are not SearchPanelColumnInfoWrapperBase instances,
            // so the returned list holds only wrapper objects.
            List<SearchPanelColumnInfoWrapperBase> list = base.CreateSearchPanelColumnInfoList().OfType<SearchPanelColumnInfoWrapperBase>().ToList();
            if(RenderHelper.IsPreviewSearchEnabled) {
                // The preview wrapper is appended after all base columns, and only when preview
                // search is enabled in the render helper.
                list.Add(new SearchPanelPreviewColumnInfoWrapper(TreeList));
            }
            return list;
        }
    }
    /// <summary>
    /// Hides the base indexer and FindByName with versions that cast to TreeListToolbar, so callers
    /// get the tree-list type directly.
    /// </summary>
    public class TreeListToolbarCollection : GridToolbarCollection {
        public TreeListToolbarCollection(ASPxTreeList treeList) : base(treeList) { }

        public new TreeListToolbar this[int index] {
            get { return (TreeListToolbar)GetItem(index); }
        }

        public new TreeListToolbar FindByName(string name) {
            // Casting a null reference gives null, so a missing name still returns null rather
            // than throwing.
            return (TreeListToolbar)base.FindByName(name);
        }

        /// <summary>
        /// Reports TreeListToolbar as the element type the collection expects.
        /// </summary>
        protected override Type GetKnownType() {
            return typeof(TreeListToolbar);
        }
    }

    public class TreeListToolbar : GridToolbar {
        [
        Description("Gets the collection of items within the toolbar and provides indexed access to them."),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        MergableProperty(false), NotifyParentProperty(true),
        AutoFormatDisable
        ]
        public new TreeListToolbarItemCollection Items {
            // Casts the base collection, so it depends on the base toolbar holding a
            // TreeListToolbarItemCollection.
            get { return (TreeListToolbarItemCollection)base.Items; }
        }

        /// <summary>
        /// Makes the root menu item a TreeListToolbarItem, which gives the toolbar's item tree a
        /// tree-list-typed root.
        /// </summary>
        protected override GridToolbarItem CreateRootItem() {
            return new TreeListToolbarItem(this);
        }
    }

    public class TreeListToolbarItemCollection : GridToolbarItemCollection {
        public TreeListToolbarItemCollection() { }
        /// <summary>
        /// This overload attaches the new collection to an existing parent item, while the
        /// parameterless one creates it with no parent.
        /// </summary>
        public TreeListToolbarItemCollection(GridToolbarItem menuItem) : base(menuItem) { }
        public new TreeListToolbarItem this[int index] {
            get { return (TreeListToolbarItem)GetItem(index); }
        }
        public new TreeListToolbarItem FindByName(string name) {
            return (TreeListToolbarItem)base.FindByName(name);
        }
        public new TreeListToolbarItem FindByText(string text) {
            return (TreeListToolbarItem)base.FindByText(text);
        }
        /// <summary>
        /// Lists TreeListToolbarItem as the only known item type for this collection.
        /// </summary>
        protected override Type[] GetKnownTypes() {
            return new Type[] { typeof(TreeListToolbarItem) };
        }
    }
}
