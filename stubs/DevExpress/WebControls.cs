// Stand-in for the DevExpress web editors, menus, popups, panels, images, edit properties and
// form-layout types that 002 and 005 use: written from the callers, only the members they use.
// Editors render as plain HTML elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.Internal;

namespace DevExpress.Web
{
    public enum AnimationType { None, Fade }
    public enum AutoSeparatorMode { None, EndOfGroup }
    public enum BorderCollapse { Collapse, Separate }
    public enum ButtonRenderMode { Button, Link }
    public enum CloseAction { None, CloseButton }
    public enum ColumnResizeMode { Disabled, NextColumn }
    public enum EditorInplaceMode { StandAlone, Inplace }
    public enum FormLayoutAdaptivityMode { Off, SingleColumnWindowLimit }
    public enum FormLayoutHorizontalAlign { NotSet, Left }
    public enum GridViewAutoFilterEventKind { CreateCriteria, ExtractDisplayText }
    public enum GroupBoxDecoration { Default, None }
    [Flags] public enum ImageFlags { None = 0, IsSprite = 1, IsSpriteElement = 2, UseIESpecificCssClass = 4 }
    public enum LayoutItemCaptionLocation { NotSet, Left, Bottom }
    public enum ListEditSelectionMode { Single, Multiple }
    public enum PopupAction { None, LeftMouseClick }
    public enum PopupAdaptiveHorizontalAlign { WindowCenter }
    public enum PopupAdaptiveVerticalAlign { WindowCenter }
    public enum PopupControlAdaptivityMode { Disabled, OnWindowInnerWidth }
    public enum PopupHorizontalAlign { NotSet, WindowCenter }
    public enum PopupMenuCloseAction { OuterMouseClick }
    public enum PopupVerticalAlign { NotSet, WindowCenter }
    public enum ResizingMode { Postponed, Live }
    public enum ScrollBarMode { Hidden, Visible, Auto }
    public enum SpinEditNumberType { Integer, Float }

    public class ImageInfo
    {
        public ImageInfo(string name, ImageFlags flags, int size, string spriteName)
        {
            Name = name;
            Flags = flags;
            Size = size;
            SpriteName = spriteName;
        }

        public string Name { get; private set; }
        public ImageFlags Flags { get; private set; }
        public int Size { get; private set; }
        public string SpriteName { get; private set; }
        public string ControlName { get; set; }
    }

    public abstract class ImagePropertiesBase : PropertiesBase
    {
        protected ImagePropertiesBase() { }
        protected ImagePropertiesBase(IPropertiesOwner owner) : base(owner) { }

        public string Url { get { return GetStringProperty("Url", ""); } set { SetStringProperty("Url", "", value); } }
        public string SpriteCssClass { get { return GetStringProperty("SpriteCssClass", ""); } set { SetStringProperty("SpriteCssClass", "", value); } }
        public Unit Width { get { return GetUnitProperty("Width", Unit.Empty); } set { SetUnitProperty("Width", Unit.Empty, value); } }
        public Unit Height { get { return GetUnitProperty("Height", Unit.Empty); } set { SetUnitProperty("Height", Unit.Empty, value); } }

        public void CopyFrom(ImagePropertiesBase source) { Assign(source); }
    }

    public class ImageProperties : ImagePropertiesBase
    {
        public ImageProperties() { }
        public ImageProperties(IPropertiesOwner owner) : base(owner) { }
    }

    public class ItemImagePropertiesBase : ImageProperties { }
    public class ItemImageProperties : ItemImagePropertiesBase { public ItemImageProperties() { } }

    /// <summary>A control's named images: each listed image gets a sprite CSS class from its control and name.</summary>
    public class ImagesBase : PropertiesBase
    {
        private Dictionary<string, ImageInfo> m_infoIndex;

        public ImagesBase(ISkinOwner owner) { Owner = owner; }

        public new ISkinOwner Owner { get; private set; }
        public string SpriteCssFilePath { get { return GetStringProperty("SpriteCssFilePath", ""); } set { SetStringProperty("SpriteCssFilePath", "", value); } }

        protected Dictionary<string, ImageInfo> InfoIndex
        {
            get
            {
                if (m_infoIndex == null)
                {
                    List<ImageInfo> list = new List<ImageInfo>();
                    PopulateImageInfoList(list);
                    m_infoIndex = new Dictionary<string, ImageInfo>();
                    foreach (ImageInfo info in list)
                        m_infoIndex[info.Name] = info;
                }
                return m_infoIndex;
            }
        }

        protected virtual void PopulateImageInfoList(List<ImageInfo> list) { }
        protected virtual bool KeepDefaultSizes { get { return false; } }
        protected virtual string GetCssPostFix() { return ""; }
        protected virtual string GetCssResourcesFolderPath() { return ""; }
        protected virtual string GetDesignTimeResourceSpriteImagePath() { return ""; }
        protected virtual string GetDesignTimeSpriteCssResourceFullPath() { return ""; }
        protected virtual string GetImageResourcesFolderPath() { return ""; }
        protected internal virtual string GetAdditionalSpriteResourcePath() { return ""; }
        protected internal virtual Type GetResourceType() { return GetType(); }
        protected internal virtual string GetSpriteResourcePath() { return ""; }
        /// <summary>
        /// The body is empty in this stub, so no sprite CSS file is added to the page; DevExpress
        /// registers the control's default sprite stylesheet there.
        /// </summary>
        protected internal void RegisterDefaultSpriteCssFile(Page page) { }

        public ImageProperties GetImageProperties(Page page, string imageName) { return GetImageProperties(page, imageName, true); }

        public virtual ImageProperties GetImageProperties(Page page, string imageName, bool encode)
        {
            ImageProperties properties = new ImageProperties();
            ImageInfo info;
            if (InfoIndex.TryGetValue(imageName, out info))
            {
                properties.SpriteCssClass = "dx" + (info.ControlName ?? "") + "-" + info.SpriteName + GetCssPostFix();
                if (info.Size > 0)
                    properties.Width = properties.Height = Unit.Pixel(info.Size);
            }
            return properties;
        }
    }

    public abstract class EditPropertiesBase : PropertiesBase
    {
        protected EditPropertiesBase() { }
        protected EditPropertiesBase(IPropertiesOwner owner) : base(owner) { }

        public string DisplayFormatString { get { return GetStringProperty("DisplayFormatString", ""); } set { SetStringProperty("DisplayFormatString", "", value); } }
    }

    public class TimeSectionProperties { public bool Visible { get; set; } }

    public class BinaryImageEditProperties : EditPropertiesBase { public BinaryImageEditProperties() { } }
    public class ButtonEditProperties : EditPropertiesBase { public ButtonEditProperties() { } public ButtonEditProperties(IPropertiesOwner owner) : base(owner) { } }
    public class CheckBoxProperties : EditPropertiesBase { public CheckBoxProperties() { } public CheckBoxProperties(IPropertiesOwner owner) : base(owner) { } }
    public class ColorEditProperties : EditPropertiesBase { public ColorEditProperties() { } }
    public class ComboBoxProperties : EditPropertiesBase { public ComboBoxProperties() { } public ComboBoxProperties(IPropertiesOwner owner) : base(owner) { } }
    public class DropDownEditProperties : EditPropertiesBase { public DropDownEditProperties() { } public DropDownEditProperties(IPropertiesOwner owner) : base(owner) { } }
    public class HyperLinkProperties : EditPropertiesBase { public HyperLinkProperties() { } public HyperLinkProperties(IPropertiesOwner owner) : base(owner) { } }
    public class ImageEditProperties : EditPropertiesBase { public ImageEditProperties() { } }
    public class MemoProperties : EditPropertiesBase { public MemoProperties() { } public MemoProperties(IPropertiesOwner owner) : base(owner) { } }
    public class ProgressBarProperties : EditPropertiesBase { public ProgressBarProperties() { } }
    public class SpinEditProperties : EditPropertiesBase { public SpinEditProperties() { } public SpinEditProperties(IPropertiesOwner owner) : base(owner) { } }
    public class TextBoxProperties : EditPropertiesBase { public TextBoxProperties() { } public TextBoxProperties(IPropertiesOwner owner) : base(owner) { } }
    public class TimeEditProperties : EditPropertiesBase { public TimeEditProperties() { } }
    public class TokenBoxProperties : EditPropertiesBase { public TokenBoxProperties() { } public TokenBoxProperties(IPropertiesOwner owner) : base(owner) { } }
    public class ListBoxProperties : EditPropertiesBase
    {
        public ListBoxProperties() { }
        public ListEditSelectionMode SelectionMode { get; set; }
    }

    public class DateEditProperties : EditPropertiesBase
    {
        private readonly TimeSectionProperties m_timeSection = new TimeSectionProperties();

        public DateEditProperties() { }
        public DateEditProperties(IPropertiesOwner owner) : base(owner) { }

        public string EditFormatString { get { return GetStringProperty("EditFormatString", ""); } set { SetStringProperty("EditFormatString", "", value); } }
        public TimeSectionProperties TimeSectionProperties { get { return m_timeSection; } }
    }

    /// <summary>Base of the editors: a value, posted back under the editor's UniqueID, rendered as an input.</summary>
    public abstract class ASPxEditBase : ASPxWebControl, IPostBackDataHandler
    {
        protected ASPxEditBase() { }

        public string ClientInstanceName { get { return ClientInstanceNameInternal; } set { ClientInstanceNameInternal = value; } }
        public object Value { get; set; }

        protected override bool LoadPostData(System.Collections.Specialized.NameValueCollection postCollection)
        {
            string value = postCollection[UniqueID];
            if (value == null)
                return false;
            Value = value;
            return true;
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Value != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToString(Value));
            base.AddAttributesToRender(writer);
        }
    }

    public class ASPxEdit<TProps> : ASPxEditBase where TProps : EditPropertiesBase, new()
    {
        private readonly TProps m_properties = new TProps();
        private readonly AppearanceStyleBase m_rootStyle = new AppearanceStyleBase();

        public TProps Properties { get { return m_properties; } }
        public AppearanceStyleBase RootStyle { get { return m_rootStyle; } }
        public string DisplayFormatString { get { return m_properties.DisplayFormatString; } set { m_properties.DisplayFormatString = value; } }
    }

    public class ASPxLabel : ASPxEditBase
    {
        public string Text { get; set; }
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Span; } }
        protected override void RenderContents(HtmlTextWriter writer) { writer.WriteEncodedText(Text ?? Convert.ToString(Value)); }
        /// <summary>
        /// Only id and class are written here, so inline style and other WebControl attributes set
        /// on the label are dropped; the DevExpress label also renders its appearance styles.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer) { AddAttributesToRenderCore(writer); }
        private void AddAttributesToRenderCore(HtmlTextWriter writer) { if (ID != null) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID); if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass); }
    }

    public class ASPxBinaryImage : ASPxEdit<BinaryImageEditProperties> { }
    public class ASPxCheckBox : ASPxEdit<CheckBoxProperties> { }
    public class ASPxRadioButton : ASPxEdit<CheckBoxProperties> { }
    public class ASPxCheckBoxList : ASPxEdit<ListBoxProperties> { }
    public class ASPxColorEdit : ASPxEdit<ColorEditProperties> { }
    public class ASPxComboBox : ASPxEdit<ComboBoxProperties> { }
    public class ASPxDropDownEdit : ASPxEdit<DropDownEditProperties> { }
    public class ASPxListBox : ASPxEdit<ListBoxProperties> { }
    public class ASPxMemo : ASPxEdit<MemoProperties> { }
    public class ASPxTextBox : ASPxEdit<TextBoxProperties> { }
    public class ASPxTimeEdit : ASPxEdit<TimeEditProperties> { }
    public class ASPxTokenBox : ASPxEdit<TokenBoxProperties> { public bool AllowCustomTokens { get; set; } }

    public class ASPxSpinEdit : ASPxEdit<SpinEditProperties>
    {
        public decimal MaxValue { get; set; }
        public decimal MinValue { get; set; }
        public SpinEditNumberType NumberType { get; set; }
    }

    public class ASPxDateEdit : ASPxEdit<DateEditProperties>
    {
        public string EditFormatString { get { return Properties.EditFormatString; } set { Properties.EditFormatString = value; } }
        public TimeSectionProperties TimeSectionProperties { get { return Properties.TimeSectionProperties; } }
    }

    public class EditButton : CollectionItem
    {
        public EditButton() { }
        public string Text { get { return GetStringProperty("Text", ""); } set { SetStringProperty("Text", "", value); } }
    }

    public class EditButtonCollection : Collection<EditButton>
    {
        public EditButton Add(string text)
        {
            EditButton button = new EditButton { Text = text };
            Add(button);
            return button;
        }
    }

    public class ASPxButtonEdit : ASPxEdit<ButtonEditProperties>
    {
        private readonly EditButtonCollection m_buttons = new EditButtonCollection();
        public EditButtonCollection Buttons { get { return m_buttons; } }
        public string NullText { get; set; }
    }

    public class ListEditItem : CollectionItem
    {
        public ListEditItem() { }
        public string Text { get { return GetStringProperty("Text", ""); } set { SetStringProperty("Text", "", value); } }
        public object Value { get { return GetObjectProperty("Value", null); } set { SetObjectProperty("Value", null, value); } }
    }

    public class ListEditItemCollection : Collection<ListEditItem>
    {
        public ListEditItem Add(string text, object value)
        {
            ListEditItem item = new ListEditItem { Text = text, Value = value };
            Add(item);
            return item;
        }
    }

    public class BorderWrapper { public BorderStyle BorderStyle { get; set; } }

    public class ASPxRadioButtonList : ASPxEdit<ListBoxProperties>
    {
        private readonly BorderWrapper m_border = new BorderWrapper();
        private readonly ListEditItemCollection m_items = new ListEditItemCollection();

        public BorderWrapper Border { get { return m_border; } }
        public ListEditItemCollection Items { get { return m_items; } }
        public RepeatDirection RepeatDirection { get; set; }
        public Type ValueType { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (ListEditItem item in m_items)
            {
                writer.Write("<label><input type=\"radio\" name=\"" + UniqueID + "\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(Convert.ToString(item.Value)) + "\"/>");
                writer.WriteEncodedText(item.Text);
                writer.Write("</label>");
            }
        }
    }

    public class ASPxButton : ASPxWebControl
    {
        public bool AutoPostBack { get; set; }
        public string ClientInstanceName { get { return ClientInstanceNameInternal; } set { ClientInstanceNameInternal = value; } }
        public ButtonRenderMode RenderMode { get; set; }
        public string Text { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return RenderMode == ButtonRenderMode.Link ? HtmlTextWriterTag.A : HtmlTextWriterTag.Button; } }
        protected override void RenderContents(HtmlTextWriter writer) { writer.WriteEncodedText(Text ?? ""); }
    }

    public class ASPxPanel : ASPxWebControl
    {
        public string ClientInstanceName { get { return ClientInstanceNameInternal; } set { ClientInstanceNameInternal = value; } }
        public string DefaultButton { get; set; }
    }

    public class ASPxRoundPanel : ASPxPanel { }

    public class ContentControl : Control { }
    public class PopupControlContentControl : ContentControl { }

    public class PopupAdaptivitySettings
    {
        public PopupAdaptiveHorizontalAlign HorizontalAlign { get; set; }
        public Unit MinWidth { get; set; }
        public PopupControlAdaptivityMode Mode { get; set; }
        public PopupAdaptiveVerticalAlign VerticalAlign { get; set; }
    }

    public class ASPxPopupControl : ASPxWebControl
    {
        private readonly PopupAdaptivitySettings m_adaptivity = new PopupAdaptivitySettings();

        public ASPxPopupControl() { }
        /// <summary>
        /// The owner argument is ignored in this stub, unlike DevExpress, which keeps it as the
        /// popup's owner.
        /// </summary>
        public ASPxPopupControl(IWebControlObject owner) { }

        public bool AllowDragging { get; set; }
        public CloseAction CloseAction { get; set; }
        public bool CloseOnEscape { get; set; }
        public bool Modal { get; set; }
        public PopupAction PopupAction { get; set; }
        public AnimationType PopupAnimationType { get; set; }
        public string PopupElementID { get; set; }
        public PopupHorizontalAlign PopupHorizontalAlign { get; set; }
        public PopupVerticalAlign PopupVerticalAlign { get; set; }
        public PopupAdaptivitySettings SettingsAdaptivity { get { return m_adaptivity; } }

        protected override StylesBase CreateStyles() { return new PopupControlStyles(this); }
        protected virtual bool LoadWindowsState(string state) { return false; }
    }

    public class MenuItem : CollectionItem
    {
        private readonly ItemImageProperties m_image = new ItemImageProperties();
        private MenuItemCollection m_items;

        public MenuItem() { }

        public bool BeginGroup { get { return GetBoolProperty("BeginGroup", false); } set { SetBoolProperty("BeginGroup", false, value); } }
        public string GroupName { get { return GetStringProperty("GroupName", ""); } set { SetStringProperty("GroupName", "", value); } }
        public string Name { get { return GetStringProperty("Name", ""); } set { SetStringProperty("Name", "", value); } }
        public string Text { get { return GetStringProperty("Text", ""); } set { SetStringProperty("Text", "", value); } }
        public string ToolTip { get { return GetStringProperty("ToolTip", ""); } set { SetStringProperty("ToolTip", "", value); } }
        public ItemImageProperties Image { get { return m_image; } }
        public MenuItemCollection Items { get { return m_items ?? (m_items = CreateItems()); } }

        protected virtual MenuItemCollection CreateItems() { return new MenuItemCollection(this); }

        public override void Assign(CollectionItem source)
        {
            base.Assign(source);
            MenuItem item = source as MenuItem;
            if (item != null)
                m_image.Assign(item.m_image);
        }

        protected override System.Web.UI.IStateManager[] GetStateManagedObjects() { return new System.Web.UI.IStateManager[] { m_image }; }
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        public MenuItemCollection() { }
        public MenuItemCollection(MenuItem menuItem) { MenuItem = menuItem; }

        public MenuItem MenuItem { get; private set; }

        public MenuItem FindByName(string name) { return Find(item => item.Name == name); }

        public MenuItem FindByText(string text) { return Find(item => item.Text == text); }

        MenuItem Find(Func<MenuItem, bool> match)
        {
            foreach (MenuItem item in this)
            {
                if (match(item))
                    return item;
                MenuItem found = item.Items.Find(match);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class MenuClientSideEvents : CallbackClientSideEventsBase
    {
        public string ItemClick { get { return GetEventHandler("ItemClick"); } set { SetEventHandler("ItemClick", value); } }

        protected override void AddEventNames(List<string> names)
        {
            base.AddEventNames(names);
            names.Add("ItemClick");
        }
    }

    public class MenuAdaptivitySettings
    {
        public bool EnableAutoHideRootItems { get; set; }
        public bool EnableCollapseRootItemsToIcons { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>A menu: its items render as a list of named entries.</summary>
    public class ASPxMenuBase : ASPxWebControl
    {
        private readonly MenuItemCollection m_items = new MenuItemCollection();

        public bool AccessibilityCompliant { get; set; }
        public bool EnableScrolling { get; set; }
        public MenuClientSideEvents ClientSideEvents { get { return (MenuClientSideEvents)ClientSideEventsInternal; } }
        public MenuItemCollection Items { get { return m_items; } }

        protected override ClientSideEventsBase CreateClientSideEvents() { return new MenuClientSideEvents(); }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            RenderItems(writer, m_items);
        }

        private static void RenderItems(HtmlTextWriter writer, MenuItemCollection items)
        {
            if (items.Count == 0)
                return;
            writer.Write("<ul>");
            foreach (MenuItem item in items)
            {
                writer.Write("<li data-name=\"" + System.Web.HttpUtility.HtmlAttributeEncode(item.Name) + "\" title=\"" + System.Web.HttpUtility.HtmlAttributeEncode(item.ToolTip) + "\">");
                writer.WriteEncodedText(item.Text);
                RenderItems(writer, item.Items);
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }

    public class ASPxMenu : ASPxMenuBase
    {
        private readonly MenuAdaptivitySettings m_adaptivity = new MenuAdaptivitySettings();

        public AutoSeparatorMode AutoSeparators { get; set; }
        public MenuAdaptivitySettings SettingsAdaptivity { get { return m_adaptivity; } }
        public bool ShowAsToolbar { get; set; }
    }

    public class ASPxPopupMenu : ASPxMenuBase
    {
        public PopupMenuCloseAction CloseAction { get; set; }
    }

    public class LayoutStyle
    {
        private readonly Paddings m_paddings = new Paddings();
        public string CssClass { get; set; }
        public Paddings Paddings { get { return m_paddings; } }
    }

    public abstract class LayoutItemBase : CollectionItem
    {
        public string Name { get { return GetStringProperty("Name", ""); } set { SetStringProperty("Name", "", value); } }
        public string Caption { get { return GetStringProperty("Caption", ""); } set { SetStringProperty("Caption", "", value); } }
        public string CssClass { get { return GetStringProperty("CssClass", ""); } set { SetStringProperty("CssClass", "", value); } }
        public DefaultBoolean ShowCaption { get { return GetEnumProperty("ShowCaption", DefaultBoolean.Default); } set { SetEnumProperty("ShowCaption", DefaultBoolean.Default, value); } }
        public int ColumnSpan { get { return GetIntProperty("ColumnSpan", 1); } set { SetIntProperty("ColumnSpan", 1, value); } }

        internal abstract Control CreateControl();
    }

    public class EmptyLayoutItem : LayoutItemBase
    {
        internal override Control CreateControl() { return new WebControl(HtmlTextWriterTag.Div) { CssClass = CssClass }; }
    }

    /// <summary>A captioned item holding controls.</summary>
    public class LayoutItem : LayoutItemBase
    {
        private readonly LayoutStyle m_parentContainerStyle = new LayoutStyle();

        public LayoutItem() { }

        public FormLayoutHorizontalAlign HorizontalAlign { get; set; }
        public LayoutStyle ParentContainerStyle { get { return m_parentContainerStyle; } }
        public LayoutItemCaptionLocation CaptionLocation { get; set; }
        internal List<Control> Controls { get; } = new List<Control>();

        internal override Control CreateControl()
        {
            WebControl div = new WebControl(HtmlTextWriterTag.Div) { CssClass = ((CssClass ?? "") + " " + (m_parentContainerStyle.CssClass ?? "")).Trim() };
            div.Attributes["data-name"] = Name;
            if (ShowCaption != DefaultBoolean.False && !string.IsNullOrEmpty(Caption))
                div.Controls.Add(new LiteralControl("<label>" + System.Web.HttpUtility.HtmlEncode(Caption) + "</label>"));
            foreach (Control control in Controls)
                div.Controls.Add(control);
            return div;
        }
    }

    public class LayoutGroup : LayoutItemBase
    {
        private readonly LayoutItemCollection m_items = new LayoutItemCollection();
        private readonly LayoutStyle m_groupBoxStyle = new LayoutStyle();
        private readonly Paddings m_paddings = new Paddings();

        public LayoutGroup() { }

        public GroupBoxDecoration GroupBoxDecoration { get; set; }
        public LayoutStyle GroupBoxStyle { get { return m_groupBoxStyle; } }
        public LayoutItemCollection Items { get { return m_items; } }
        public Paddings Paddings { get { return m_paddings; } }

        internal override Control CreateControl()
        {
            WebControl div = new WebControl(HtmlTextWriterTag.Div) { CssClass = ((CssClass ?? "") + " " + (m_groupBoxStyle.CssClass ?? "")).Trim() };
            div.Attributes["data-name"] = Name;
            if (ShowCaption == DefaultBoolean.True && !string.IsNullOrEmpty(Caption))
                div.Controls.Add(new LiteralControl("<h3>" + System.Web.HttpUtility.HtmlEncode(Caption) + "</h3>"));
            foreach (LayoutItemBase item in m_items)
                div.Controls.Add(item.CreateControl());
            return div;
        }
    }

    public class TabbedLayoutGroup : LayoutGroup { }
    public class TabPage : CollectionItem { }

    public class LayoutItemCollection : Collection<LayoutItemBase>
    {
        public LayoutGroup CreateGroup(string caption, bool showCaption)
        {
            LayoutGroup group = new LayoutGroup { Caption = caption, ShowCaption = showCaption ? DefaultBoolean.True : DefaultBoolean.False };
            Add(group);
            return group;
        }

        public LayoutItem InsertTableView(string name, int index, Control[] controls)
        {
            LayoutItem item = new LayoutItem { Name = name };
            item.Controls.Add(new DevExpress.Web.Internal.LayoutBuilder.DialogTableView(controls));
            Insert(Math.Min(index, Count), item);
            return item;
        }

        internal LayoutItemBase FindByName(string name)
        {
            foreach (LayoutItemBase item in this)
            {
                if (item.Name == name)
                    return item;
                LayoutGroup group = item as LayoutGroup;
                LayoutItemBase found = group == null ? null : group.Items.FindByName(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class FormLayoutAdaptivitySettings
    {
        public FormLayoutAdaptivityMode AdaptivityMode { get; set; }
        public int SwitchToSingleColumnAtWindowInnerWidth { get; set; }
    }

    public class FormLayoutStyles
    {
        private readonly LayoutStyle m_layoutGroup = new LayoutStyle();
        public LayoutStyle LayoutGroup { get { return m_layoutGroup; } }
    }

    public class WebColumnCollectionBase : Collection
    {
        public WebColumnCollectionBase(IWebControlObject owner) : base(owner) { }
    }

    /// <summary>A column of a grid-like control: caption, name, visibility, index and width in view state.</summary>
    public abstract class WebColumnBase : CollectionItem
    {
        protected WebColumnBase() { }

        public string Caption { get { return GetStringProperty("Caption", ""); } set { SetStringProperty("Caption", "", value); OnColumnChanged(); } }
        public string Name { get { return GetStringProperty("Name", ""); } set { SetStringProperty("Name", "", value); } }
        public bool Visible { get { return GetBoolProperty("Visible", true); } set { SetBoolProperty("Visible", true, value); OnColumnChanged(); } }
        public int VisibleIndex { get { return GetIntProperty("VisibleIndex", -1); } set { SetIntProperty("VisibleIndex", -1, value); OnColumnChanged(); } }
        public Unit Width { get { return GetUnitProperty("Width", Unit.Empty); } set { SetUnitProperty("Width", Unit.Empty, value); } }
        public IWebControlObject OwnerControl { get { return Collection == null ? null : Collection.Owner; } }

        protected internal virtual void OnColumnChanged() { }
        protected virtual string GetDesignTimeCaption() { return Caption; }
        protected virtual string[] GetDesignTimeHiddenPropertyNames() { return new string[0]; }
        protected virtual PropertiesBase GetDesignTimeItemEditProperties() { return null; }
        protected virtual bool GetDesignTimeVisible() { return Visible; }
        protected virtual int GetDesignTimeVisibleIndex() { return VisibleIndex; }
        protected virtual void SetDesignTimeVisible(bool visible) { Visible = visible; }
        protected virtual void SetDesignTimeVisibleIndex(int index) { VisibleIndex = index; }

        public override string ToString() { return string.IsNullOrEmpty(Caption) ? Name : Caption; }
    }

    public class CreateEditControlArgs
    {
        /// <summary>
        /// images, styles, skinOwner and allowEditorSizeRecalc are dropped in this stub and no
        /// property exposes them; DevExpress keeps them for the editor it creates.
        /// </summary>
        public CreateEditControlArgs(object value, Type dataType, ImagesBase images, StylesBase styles, ISkinOwner skinOwner, EditorInplaceMode mode, bool allowEditorSizeRecalc)
        {
            Value = value;
            DataType = dataType;
            Mode = mode;
        }

        public object Value { get; private set; }
        public Type DataType { get; private set; }
        public EditorInplaceMode Mode { get; private set; }
    }
}
