// Stand-in for the DevExpress.Web.Data event arguments, the design-time attributes and the dialog
// form layout helpers that 002 uses: written from the callers, only the members they use.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.Internal.Dialogs;

namespace DevExpress.Web.Data
{
    /// <summary>
    /// Carries the key and value dictionaries of a row edit through the ASPxData edit event
    /// arguments. Each values holder creates its own empty OrderedDictionary instances, and the
    /// matching "-ing" arguments take those same instances. The updated and deleted arguments take
    /// them again from the "-ing" arguments, along with the affected row count and any exception,
    /// while the inserted arguments take their values as a parameter. Two design-time attributes
    /// keep their single constructor value. For dialog form layouts, DialogsHelper adds named
    /// layout items that hold editors, and IFormLayout builds one child control per item when
    /// Controls is first read and rebuilds them before each render.
    /// </summary>
    public delegate void ASPxDataDeletedEventHandler(object sender, ASPxDataDeletedEventArgs e);
    public delegate void ASPxDataUpdatedEventHandler(object sender, ASPxDataUpdatedEventArgs e);

    public class ASPxDataUpdateValues
    {
        public ASPxDataUpdateValues() { }
        public OrderedDictionary Keys { get; } = new OrderedDictionary();
        public OrderedDictionary NewValues { get; } = new OrderedDictionary();
        public OrderedDictionary OldValues { get; } = new OrderedDictionary();
    }

    public class ASPxDataInsertValues
    {
        public ASPxDataInsertValues() { }
        public OrderedDictionary NewValues { get; } = new OrderedDictionary();
    }

    public class ASPxDataDeleteValues
    {
        public ASPxDataDeleteValues() { }
        public OrderedDictionary Keys { get; } = new OrderedDictionary();
        public OrderedDictionary Values { get; } = new OrderedDictionary();
    }

    public class ASPxDataUpdatingEventArgs : CancelEventArgs
    {
        public ASPxDataUpdatingEventArgs(ASPxDataUpdateValues values) { Keys = values.Keys; NewValues = values.NewValues; OldValues = values.OldValues; }
        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
        public OrderedDictionary OldValues { get; private set; }
    }

    public class ASPxDataInsertingEventArgs : CancelEventArgs
    {
        public ASPxDataInsertingEventArgs(ASPxDataInsertValues values) { NewValues = values.NewValues; }
        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        public ASPxDataDeletingEventArgs(ASPxDataDeleteValues values) { Keys = values.Keys; Values = values.Values; }
        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary Values { get; private set; }
    }

    public class ASPxDataBaseUpdatedEventArgs : EventArgs
    {
        protected ASPxDataBaseUpdatedEventArgs(int affectedRecords, Exception exception)
        {
            AffectedRecords = affectedRecords;
            Exception = exception;
        }

        public int AffectedRecords { get; private set; }
        public Exception Exception { get; private set; }
        public bool ExceptionHandled { get; set; }
    }

    public class ASPxDataUpdatedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataUpdatedEventArgs(int affectedRecords, Exception exception, ASPxDataUpdatingEventArgs e) : base(affectedRecords, exception)
        {
            Keys = e.Keys;
            NewValues = e.NewValues;
        }

        public OrderedDictionary Keys { get; private set; }
        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataInsertedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataInsertedEventArgs(int affectedRecords, Exception exception) : this(affectedRecords, exception, new OrderedDictionary()) { }
        public ASPxDataInsertedEventArgs(int affectedRecords, Exception exception, OrderedDictionary values) : base(affectedRecords, exception) { NewValues = values; }

        public OrderedDictionary NewValues { get; private set; }
    }

    public class ASPxDataDeletedEventArgs : ASPxDataBaseUpdatedEventArgs
    {
        public ASPxDataDeletedEventArgs(int affectedRecords, Exception exception, ASPxDataDeletingEventArgs e) : base(affectedRecords, exception) { Keys = e.Keys; }

        public OrderedDictionary Keys { get; private set; }
    }
}

namespace DevExpress.Web.Design
{
    public class DXClientDocumentationProviderWebAttribute : Attribute
    {
        public DXClientDocumentationProviderWebAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class DXWebToolboxItemAttribute : Attribute
    {
        public DXWebToolboxItemAttribute(bool visible) { Visible = visible; }
        public bool Visible { get; }
    }
}

namespace DevExpress.Web.Rendering { internal static class NamespaceMarker { } }
namespace DevExpress.Web.FormLayout { internal static class NamespaceMarker { } }
namespace DevExpress.Web.FormLayout.Internal { internal static class NamespaceMarker { } }

namespace DevExpress.Web.FormLayout.Internal.RuntimeHelpers
{
    public interface IDialogUtils
    {
        DialogControlProvider ControlProvider { get; }
        void SetButtonSmallSize(ASPxButton button);
        void SetFormLayoutVertical(IFormLayout formLayout);
        void SetLayoutGroupCssClass(LayoutGroup group, string className);
        void SetLayoutItemCssClass(LayoutItem item, string className);
    }

    public interface IDialogUtilsOwner
    {
        IDialogUtils GetDialogUtils();
    }

    public interface IDialogUserControl
    {
        void Initialize(IDialogUtilsOwner owner);
    }

    /// <summary>A form layout: its items (groups of captioned controls) render as nested divs.</summary>
    public abstract class IFormLayout : ASPxWebControl
    {
        private readonly LayoutItemCollection m_items = new LayoutItemCollection();
        private readonly FormLayoutAdaptivitySettings m_adaptivity = new FormLayoutAdaptivitySettings();
        private readonly FormLayoutStyles m_styles = new FormLayoutStyles();

        public string ClientInstanceName { get { return ClientInstanceNameInternal; } set { ClientInstanceNameInternal = value; } }
        public DialogControlProvider ControlProvider { get; set; }
        public LayoutItemCollection Items { get { return m_items; } }
        public FormLayoutAdaptivitySettings SettingsAdaptivity { get { return m_adaptivity; } }
        public FormLayoutStyles Styles { get { return m_styles; } }

        public virtual void ApplyCommonSettings() { }
        public virtual string GetLocalizedText(Enum value) { return value.ToString(); }

        public LayoutItemBase FindItemOrGroupByName(string name) { return m_items.FindByName(name); }

        /// <summary>The items' controls, built on first use so that posted values reach their editors.</summary>
        public override ControlCollection Controls { get { EnsureChildControls(); return base.Controls; } }

        protected override void CreateChildControls()
        {
            base.Controls.Clear();
            foreach (LayoutItemBase item in m_items)
                base.Controls.Add(item.CreateControl());
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            CreateChildControls();
            base.RenderContents(writer);
        }
    }

    public abstract class DialogFormLayoutBase : IFormLayout
    {
        public virtual string GetClientInstanceName(string name) { return name; }
        public virtual string GetControlCssPrefix() { return "dx-"; }
        public override string GetLocalizedText(Enum value) { return base.GetLocalizedText(value); }
    }

    public static class DialogsHelper
    {
        /// <summary>Adds an editor named name in its own layout item and to the editor list.</summary>
        public static T CreateEditor<T>(LayoutItemCollection items, string name, string cssClass, LayoutItemCaptionLocation captionLocation, int columnSpan, bool b1, bool b2, List<ASPxEditBase> editors) where T : ASPxEditBase, new()
        {
            T editor = new T { ID = name, CssClass = cssClass };
            LayoutItem item = CreateItem(items, name, editor);
            item.CaptionLocation = captionLocation;
            item.ColumnSpan = columnSpan;
            if (editors != null)
                editors.Add(editor);
            return editor;
        }

        public static LayoutItem CreateItem(LayoutItemCollection items, string name, Control control)
        {
            LayoutItem item = new LayoutItem { Name = name };
            item.Controls.Add(control);
            items.Add(item);
            return item;
        }

        /// <summary>Captions the named item with the layout's text for the id.</summary>
        public static void LocalizeField(IFormLayout layout, string name, Enum stringId, string suffix)
        {
            LayoutItemBase item = layout.FindItemOrGroupByName(name);
            if (item != null)
                item.Caption = layout.GetLocalizedText(stringId) + suffix;
        }
    }
}
