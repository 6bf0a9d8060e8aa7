// Stand-in for the core of the DevExpress web framework that 002 and 005 build on (view-state
// backed properties, collections, styles, images, client-side events, the web-control base with its
// client object, client state, callbacks and data helpers). Written from the callers, only the
// members they use; rendering is plain HTML plus one script that creates the client object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;

namespace DevExpress.Web
{
    public interface IPropertiesOwner { }

    public class AutoFormatDisableAttribute : Attribute { }
    public class AutoFormatEnableAttribute : Attribute { }

    /// <summary>Properties kept in a view-state bag, with the nested state-managed objects tracked alongside.</summary>
    public abstract class StateManager : IStateManager
    {
        private readonly StateBag m_viewState = new StateBag();
        private bool m_tracking;

        protected StateBag ViewState { get { return m_viewState; } }

        protected virtual IStateManager[] GetStateManagedObjects() { return new IStateManager[0]; }

        protected bool GetBoolProperty(string name, bool def) { object v = m_viewState[name]; return v == null ? def : (bool)v; }
        protected int GetIntProperty(string name, int def) { object v = m_viewState[name]; return v == null ? def : (int)v; }
        protected string GetStringProperty(string name, string def) { object v = m_viewState[name]; return v == null ? def : (string)v; }
        protected Unit GetUnitProperty(string name, Unit def) { object v = m_viewState[name]; return v == null ? def : (Unit)v; }
        protected T GetEnumProperty<T>(string name, T def) { object v = m_viewState[name]; return v == null ? def : (T)v; }
        protected object GetObjectProperty(string name, object def) { return m_viewState[name] ?? def; }

        protected void SetBoolProperty(string name, bool def, bool value) { SetProperty(name, def, value); }
        protected void SetIntProperty(string name, int def, int value) { SetProperty(name, def, value); }
        protected void SetStringProperty(string name, string def, string value) { SetProperty(name, def, value); }
        protected void SetUnitProperty(string name, Unit def, Unit value) { SetProperty(name, def, value); }
        protected void SetEnumProperty<T>(string name, T def, T value) { SetProperty(name, def, value); }
        protected void SetObjectProperty(string name, object def, object value) { SetProperty(name, def, value); }

        private void SetProperty(string name, object def, object value)
        {
            if (Equals(def, value))
                m_viewState.Remove(name);
            else
                m_viewState[name] = value;
            OnPropertyChanged();
        }

        protected virtual void OnPropertyChanged() { }

        internal void SetDirty()
        {
            m_viewState.SetDirty(true);
            foreach (IStateManager nested in GetStateManagedObjects())
            {
                StateManager manager = nested as StateManager;
                if (manager != null)
                    manager.SetDirty();
            }
        }

        internal void CopyStateFrom(StateManager source)
        {
            foreach (string key in source.m_viewState.Keys)
                m_viewState[key] = source.m_viewState[key];
        }

        bool IStateManager.IsTrackingViewState { get { return m_tracking; } }

        void IStateManager.LoadViewState(object state)
        {
            object[] parts = state as object[];
            if (parts == null)
                return;
            ((IStateManager)m_viewState).LoadViewState(parts[0]);
            IStateManager[] nested = GetStateManagedObjects();
            for (int i = 0; i < nested.Length && i + 1 < parts.Length; i++)
                if (nested[i] != null)
                    nested[i].LoadViewState(parts[i + 1]);
        }

        object IStateManager.SaveViewState()
        {
            IStateManager[] nested = GetStateManagedObjects();
            object[] parts = new object[nested.Length + 1];
            parts[0] = ((IStateManager)m_viewState).SaveViewState();
            for (int i = 0; i < nested.Length; i++)
                parts[i + 1] = nested[i] == null ? null : nested[i].SaveViewState();
            return parts;
        }

        void IStateManager.TrackViewState()
        {
            m_tracking = true;
            ((IStateManager)m_viewState).TrackViewState();
            foreach (IStateManager nested in GetStateManagedObjects())
                if (nested != null)
                    nested.TrackViewState();
        }
    }

    public abstract class PropertiesBase : StateManager
    {
        protected PropertiesBase() { }
        protected PropertiesBase(IPropertiesOwner owner) { Owner = owner; }

        public IPropertiesOwner Owner { get; private set; }

        public virtual void Assign(PropertiesBase source)
        {
            if (source != null)
                CopyStateFrom(source);
        }

        protected virtual void Changed() { }

        protected override void OnPropertyChanged() { Changed(); }

        public override string ToString() { return string.Empty; }
    }

    public abstract class CollectionItem : StateManager, IPropertiesOwner
    {
        public Collection Collection { get; internal set; }
        public int Index { get { return Collection == null ? -1 : Collection.IndexOf(this); } }

        public virtual void Assign(CollectionItem source)
        {
            if (source != null)
                CopyStateFrom(source);
        }
    }

    /// <summary>A list of collection items that is itself an IList and a state-managed object.</summary>
    public class Collection : IList, IStateManager
    {
        private readonly List<CollectionItem> m_items = new List<CollectionItem>();
        private int m_updateLock;
        private bool m_tracking;
        private bool m_dirty;

        public Collection() { }
        public Collection(IWebControlObject owner) { Owner = owner; }

        public IWebControlObject Owner { get; private set; }
        public int Count { get { return m_items.Count; } }
        public bool IsEmpty { get { return m_items.Count == 0; } }

        public void BeginUpdate() { m_updateLock++; }
        public void EndUpdate() { if (--m_updateLock == 0) Changed(); }

        protected void Changed()
        {
            if (m_tracking)
                m_dirty = true;
            if (m_updateLock == 0)
                OnChanged();
        }

        protected virtual void OnChanged() { }
        protected virtual void OnInsertComplete(int index, object value) { }
        protected virtual Type GetKnownType() { return typeof(CollectionItem); }
        protected virtual Type[] GetKnownTypes() { return new[] { GetKnownType() }; }

        protected CollectionItem GetItem(int index) { return m_items[index]; }

        internal int IndexOf(CollectionItem item) { return m_items.IndexOf(item); }

        protected void AddItem(CollectionItem item) { InsertItem(m_items.Count, item); }

        protected void InsertItem(int index, CollectionItem item)
        {
            item.Collection = this;
            m_items.Insert(index, item);
            if (m_tracking)
                ((IStateManager)item).TrackViewState();
            OnInsertComplete(index, item);
            Changed();
        }

        public void Clear()
        {
            m_items.Clear();
            Changed();
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
            Changed();
        }

        public virtual void Assign(Collection source)
        {
            BeginUpdate();
            try
            {
                m_items.Clear();
                foreach (CollectionItem item in source.m_items)
                {
                    CollectionItem copy = (CollectionItem)Activator.CreateInstance(item.GetType());
                    copy.Assign(item);
                    AddItem(copy);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }

        int IList.Add(object value) { AddItem((CollectionItem)value); return m_items.Count - 1; }
        bool IList.Contains(object value) { return m_items.Contains(value as CollectionItem); }
        int IList.IndexOf(object value) { return m_items.IndexOf(value as CollectionItem); }
        void IList.Insert(int index, object value) { InsertItem(index, (CollectionItem)value); }
        void IList.Remove(object value) { m_items.Remove(value as CollectionItem); Changed(); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        object IList.this[int index] { get { return m_items[index]; } set { m_items[index] = (CollectionItem)value; Changed(); } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)m_items).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }

        bool IStateManager.IsTrackingViewState { get { return m_tracking; } }

        /// <summary>
        /// Items added or removed after tracking began are saved whole, with their types, and
        /// recreated on load; otherwise only each existing item's changes are saved and loaded.
        /// </summary>
        void IStateManager.LoadViewState(object state)
        {
            object[] parts = state as object[];
            if (parts == null || parts.Length < 2)
                return;
            object[] items = (object[])parts[1];
            if ((bool)parts[0])
            {
                m_items.Clear();
                foreach (object[] pair in items)
                {
                    CollectionItem item = (CollectionItem)Activator.CreateInstance(Type.GetType((string)pair[0]) ?? GetKnownType());
                    ((IStateManager)item).LoadViewState(pair[1]);
                    item.Collection = this;
                    m_items.Add(item);
                }
            }
            else
            {
                for (int i = 0; i < items.Length && i < m_items.Count; i++)
                    ((IStateManager)m_items[i]).LoadViewState(items[i]);
            }
        }

        object IStateManager.SaveViewState()
        {
            if (m_dirty)
            {
                foreach (CollectionItem item in m_items)
                    item.SetDirty();
                return new object[] { true, m_items.Select(i => (object)new object[] { i.GetType().AssemblyQualifiedName, ((IStateManager)i).SaveViewState() }).ToArray() };
            }
            return new object[] { false, m_items.Select(i => ((IStateManager)i).SaveViewState()).ToArray() };
        }

        void IStateManager.TrackViewState()
        {
            m_tracking = true;
            foreach (CollectionItem item in m_items)
                ((IStateManager)item).TrackViewState();
        }
    }

    public class Collection<T> : Collection, IEnumerable<T> where T : CollectionItem
    {
        public Collection() { }
        public Collection(IWebControlObject owner) : base(owner) { }

        public T this[int index] { get { return (T)GetItem(index); } }

        public void Add(T item) { AddItem(item); }

        public void Add(params T[] items) { AddRange(items); }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                AddItem(item);
        }

        public void Insert(int index, T item) { InsertItem(index, item); }

        public int IndexOf(T item) { return base.IndexOf(item); }

        public void Remove(T item) { ((IList)this).Remove(item); }

        public new IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return (T)GetItem(i);
        }

        protected override Type GetKnownType() { return typeof(T); }
    }

    public class Paddings
    {
        public Paddings() { }
        public Paddings(Unit padding) { Padding = padding; }

        public Unit Padding { get; set; }
        public Unit PaddingLeft { get; set; }
        public Unit PaddingTop { get; set; }
        public Unit PaddingRight { get; set; }
        public Unit PaddingBottom { get; set; }

        public void Assign(Paddings source)
        {
            Padding = source.Padding;
            PaddingLeft = source.PaddingLeft;
            PaddingTop = source.PaddingTop;
            PaddingRight = source.PaddingRight;
            PaddingBottom = source.PaddingBottom;
        }

        internal void AddTo(WebControl control)
        {
            if (!Padding.IsEmpty) control.Style["padding"] = Padding.ToString();
            if (!PaddingLeft.IsEmpty) control.Style["padding-left"] = PaddingLeft.ToString();
            if (!PaddingTop.IsEmpty) control.Style["padding-top"] = PaddingTop.ToString();
            if (!PaddingRight.IsEmpty) control.Style["padding-right"] = PaddingRight.ToString();
            if (!PaddingBottom.IsEmpty) control.Style["padding-bottom"] = PaddingBottom.ToString();
        }
    }

    public class AppearanceStyleBase : Style
    {
        private readonly Paddings m_paddings = new Paddings();

        public Paddings Paddings { get { return m_paddings; } }

        public void AssignToControl(WebControl control) { AssignToControl(control, true); }

        public void AssignToControl(WebControl control, bool useCssClass)
        {
            if (useCssClass && !string.IsNullOrEmpty(CssClass))
                RenderUtils.AppendDefaultDXClassName(control, CssClass);
            control.ApplyStyle(this);
            m_paddings.AddTo(control);
        }
    }

    public class PopupWindowContentStyle : AppearanceStyleBase { }

    public class PopupControlModalBackgroundStyle : AppearanceStyleBase
    {
        public int Opacity { get; set; }
    }

    /// <summary>Named appearance styles of a control; a name's style is created on first use.</summary>
    public class StylesBase : PropertiesBase
    {
        private readonly Dictionary<string, AppearanceStyleBase> m_styles = new Dictionary<string, AppearanceStyleBase>();

        public StylesBase(ISkinOwner owner) { SkinOwner = owner; }

        public ISkinOwner SkinOwner { get; private set; }

        protected AppearanceStyleBase CreateStyleByName(string name)
        {
            AppearanceStyleBase style;
            if (!m_styles.TryGetValue(name, out style))
                m_styles[name] = style = new AppearanceStyleBase();
            return style;
        }

        public virtual void CopyFrom(StylesBase source)
        {
            foreach (KeyValuePair<string, AppearanceStyleBase> pair in source.m_styles)
                CreateStyleByName(pair.Key).CopyFrom(pair.Value);
        }

        protected internal virtual string GetCssClassNamePrefix() { return "dx"; }
    }

    public class ButtonControlStyles : StylesBase
    {
        public ButtonControlStyles(ISkinOwner owner) : base(owner) { }
    }

    public class PopupControlStyles : StylesBase
    {
        public PopupControlStyles(ISkinOwner owner) : base(owner) { }

        protected internal virtual PopupWindowContentStyle GetDefaultContentStyle() { return new PopupWindowContentStyle(); }
        protected internal virtual PopupControlModalBackgroundStyle GetDefaultModalBackgroundStyle() { return new PopupControlModalBackgroundStyle(); }
    }

    public abstract class ClientSideEventsBase : PropertiesBase
    {
        protected ClientSideEventsBase() { }
        protected ClientSideEventsBase(IPropertiesOwner owner) : base(owner) { }

        protected string GetEventHandler(string name) { return GetStringProperty(name, ""); }
        protected void SetEventHandler(string name, string value) { SetStringProperty(name, "", value); }

        protected virtual void AddEventNames(List<string> names) { names.Add("Init"); }

        /// <summary>The handlers that are set, by event name.</summary>
        internal Dictionary<string, string> GetHandlers()
        {
            List<string> names = new List<string>();
            AddEventNames(names);
            return names.Where(n => GetEventHandler(n) != "").ToDictionary(n => n, GetEventHandler);
        }
    }

    public abstract class CallbackClientSideEventsBase : ClientSideEventsBase
    {
        protected CallbackClientSideEventsBase() { }
        protected CallbackClientSideEventsBase(IPropertiesOwner owner) : base(owner) { }

        protected override void AddEventNames(List<string> names)
        {
            base.AddEventNames(names);
            names.Add("BeginCallback");
            names.Add("EndCallback");
            names.Add("CallbackError");
        }
    }

    public class LoadingPanelSettings
    {
        public int Delay { get; set; }
    }

    public class CustomJSPropertiesEventArgs : EventArgs
    {
        public CustomJSPropertiesEventArgs() : this(new Dictionary<string, object>()) { }
        public CustomJSPropertiesEventArgs(Dictionary<string, object> properties) { Properties = properties; }

        public Dictionary<string, object> Properties { get; private set; }
    }

    /// <summary>A web control that builds its child controls in CreateControlHierarchy and can rebuild them at once; its markup's inner elements are properties.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public abstract class ASPxWebControlBase : WebControl
    {
        protected ASPxWebControlBase() : base(HtmlTextWriterTag.Div) { }

        public bool EnableClientSideAPI { get; set; }

        protected virtual void ClearControlFields() { }
        protected virtual void CreateControlHierarchy() { }
        protected virtual void PrepareControlHierarchy() { }
        protected virtual string GetClientObjectClassName() { return ""; }
        protected virtual bool HasContent() { return true; }
        protected virtual bool HasRootTag() { return true; }

        protected override void CreateChildControls()
        {
            ClearControlFields();
            CreateControlHierarchy();
        }

        /// <summary>Rebuilds the child controls, and those of the framework's controls nested in them, at once.</summary>
        protected internal void RecreateControlHierarchy()
        {
            Controls.Clear();
            ClearControlFields();
            CreateControlHierarchy();
            ChildControlsCreated = true;
            EnsureNestedControls(this);
        }

        private static void EnsureNestedControls(Control parent)
        {
            foreach (Control child in parent.Controls.Cast<Control>().ToList())
            {
                ASPxWebControlBase nested = child as ASPxWebControlBase;
                if (nested != null)
                    nested.EnsureChildControls();
                EnsureNestedControls(child);
            }
        }

        protected internal void ResetControlHierarchy()
        {
            Controls.Clear();
            ClearControlFields();
            ChildControlsCreated = false;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            PrepareControlHierarchy();
            if (!HasContent())
                return;
            if (HasRootTag())
                base.Render(writer);
            else
                RenderChildren(writer);
            RenderClientObjectScript(writer);
        }

        protected virtual void RenderClientObjectScript(HtmlTextWriter writer) { }
    }

    public class ASPxInternalWebControl : ASPxWebControlBase { }

    /// <summary>
    /// The web-control base: styles, images, client-side events and JS properties; the client state
    /// posted in the field "&lt;UniqueID&gt;$State" (JSON), loaded before post data and callbacks are
    /// handled; and a script that creates the client object with its properties.
    /// </summary>
    public abstract class ASPxWebControl : ASPxWebControlBase, IWebControlObject, ISkinOwner, IPropertiesOwner, IPostBackDataHandler, IPostBackEventHandler, ICallbackEventHandler
    {
        internal protected static readonly object EventCustomJsProperties = new object();
        private ClientSideEventsBase m_clientSideEvents;
        private ImagesBase m_images;
        private StylesBase m_styles;
        private readonly Dictionary<string, object> m_jsProperties = new Dictionary<string, object>();
        private readonly LoadingPanelSettings m_loadingPanel = new LoadingPanelSettings();
        private bool m_stateLoaded;
        private object m_callbackResult;

        private readonly bool m_licensed;

        /// <summary>Asks the licence provider that the control's type declares (LicenseManager) for its licence.</summary>
        protected ASPxWebControl()
        {
            EnableClientSideAPI = true;
            EncodeHtml = true;
            License license;
            m_licensed = LicenseManager.IsValid(GetType(), this, out license);
            if (license != null)
                license.Dispose();
        }

        public static string GlobalTheme { get; set; }
        public string Theme { get; set; }
        public bool EncodeHtml { get; set; }
        public ISkinOwner ParentSkinOwner { get; set; }
        public LoadingPanelSettings SettingsLoadingPanel { get { return m_loadingPanel; } }

        protected string ClientInstanceNameInternal { get; set; }
        protected bool EnableCallBacksInternal { get; set; }
        protected Hashtable ClientObjectState { get; set; }
        protected Dictionary<string, object> JSPropertiesInternal { get { return m_jsProperties; } }
        protected ClientSideEventsBase ClientSideEventsInternal { get { return m_clientSideEvents ?? (m_clientSideEvents = CreateClientSideEvents()); } }
        protected ImagesBase ImagesInternal { get { return m_images ?? (m_images = CreateImages()); } }
        protected StylesBase StylesInternal { get { return m_styles ?? (m_styles = CreateStyles()); } }
        protected HttpRequest Request { get { return Page != null ? Page.Request : HttpContext.Current == null ? null : HttpContext.Current.Request; } }
        public new bool DesignMode { get { return Site != null && Site.DesignMode; } }

        protected internal virtual bool SupportSvgImages { get { return false; } }

        protected virtual ClientSideEventsBase CreateClientSideEvents() { return null; }
        protected virtual ImagesBase CreateImages() { return new ImagesBase(this); }
        protected virtual StylesBase CreateStyles() { return new StylesBase(this); }
        protected virtual string GetSkinControlName() { return GetType().Name; }
        protected virtual bool HasFunctionalityScripts() { return true; }
        protected virtual bool HasLoadingDiv() { return false; }
        protected virtual IStateManager[] GetStateManagedObjects() { return new IStateManager[0]; }
        protected virtual IDictionary<string, object> GetCustomJSProperties() { return m_jsProperties.Count > 0 ? m_jsProperties : null; }
        protected virtual object GetCallbackResult() { return null; }
        protected virtual bool LoadPostData(NameValueCollection postCollection) { return false; }
        protected virtual void RaisePostBackEvent(string eventArgument) { }
        protected virtual void RaiseCallbackEvent(string eventArgument) { }
        protected virtual void RegisterIncludeScripts() { }
        protected virtual void RegisterScriptBlocks() { }
        protected virtual void RegisterSystemCssFile() { }
        protected virtual void RegisterDefaultRenderCssFile() { }
        protected virtual void RegisterIconSpriteCssFiles() { }

        protected void RegisterIncludeScript(Type type, string resourceName) { }
        protected void RegisterDialogUtilsScripts() { }
        protected void RegisterScrollUtilsScripts() { }
        protected void RegisterDragAndDropUtilsScripts() { }
        protected void RegisterOfficeUtilsScripts() { }
        protected void RegisterCultureInfoScript() { }

        /// <summary>Registers the script that each handler produces, as a script block of the page.</summary>
        protected void RegisterCustomWebResourceHandlersAsScriptBlocks(ICustomWebResourceHandlerProvider provider, string parameter)
        {
            Dictionary<string, DevExpress.Utils.Function<string, string>> handlers = new Dictionary<string, DevExpress.Utils.Function<string, string>>();
            provider.RegisterCustomWebResourceHandlers(handlers);
            foreach (KeyValuePair<string, DevExpress.Utils.Function<string, string>> handler in handlers)
            {
                string script = handler.Value(parameter);
                RegisteredScripts[handler.Key] = script;
                if (Page != null)
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), handler.Key, script, true);
            }
        }

        /// <summary>The script blocks registered by this control, by key.</summary>
        public Dictionary<string, string> RegisteredScripts { get; } = new Dictionary<string, string>();

        protected void BeginRendering() { EnsureChildControls(); }
        protected void EndRendering() { }

        protected internal AppearanceStyleBase GetControlStyle()
        {
            AppearanceStyleBase style = new AppearanceStyleBase();
            style.CopyFrom(ControlStyle);
            return style;
        }

        protected internal bool IsClientVisible() { return Visible; }
        protected internal bool IsEnabled() { return Enabled; }

        protected T GetClientObjectStateValue<T>(string key)
        {
            if (ClientObjectState == null || !ClientObjectState.ContainsKey(key) || ClientObjectState[key] == null)
                return default(T);
            return (T)ClientObjectState[key];
        }

        /// <summary>Loads the client state posted for this control, once per request.</summary>
        protected internal void LoadClientObjectState(NameValueCollection postCollection)
        {
            if (m_stateLoaded || postCollection == null)
                return;
            m_stateLoaded = true;
            string json = postCollection[UniqueID + "$State"];
            if (!string.IsNullOrEmpty(json))
                ClientObjectState = HtmlConvertor.FromJSON<Hashtable>(json);
        }

        /// <summary>
        /// Adds a control made by the framework to the parent and initialises and loads it at once,
        /// unless the page's own life cycle does that as the control joins it; then its child controls
        /// are built at once, so that post data loaded before the page's Load reaches them.
        /// </summary>
        protected void PrepareUserControl(Control userControl, WebControl parent, string id, bool builtInUserControl)
        {
            userControl.ID = id;
            parent.Controls.Add(userControl);
            DevExpress.Web.Internal.Dialogs.IDialogFormElementRequiresLoad requiresLoad = userControl as DevExpress.Web.Internal.Dialogs.IDialogFormElementRequiresLoad;
            if (requiresLoad != null && parent.Page == null)
            {
                requiresLoad.ForceInit();
                requiresLoad.ForceLoad();
            }
            else if (requiresLoad != null)
                userControl.FindControl(id); // FindControl runs the control's EnsureChildControls
        }

        protected virtual void GetCreateClientObjectProperties(IDictionary properties)
        {
            if (!string.IsNullOrEmpty(ClientInstanceNameInternal))
                properties["clientInstanceName"] = ClientInstanceNameInternal;
            IDictionary<string, object> custom = GetCustomJSProperties();
            if (custom != null)
                foreach (KeyValuePair<string, object> pair in custom)
                    properties[pair.Key] = pair.Value;
            if (m_clientSideEvents != null)
                foreach (KeyValuePair<string, string> handler in m_clientSideEvents.GetHandlers())
                    properties["on" + handler.Key] = handler.Value;
        }

        /// <summary>The properties the client object is created with.</summary>
        public IDictionary GetClientObjectProperties()
        {
            Hashtable properties = new Hashtable();
            GetCreateClientObjectProperties(properties);
            return properties;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                if (Page.IsPostBack)
                    LoadClientObjectState(Page.Request.Form);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterIncludeScripts();
            RegisterSystemCssFile();
            RegisterDefaultRenderCssFile();
            RegisterIconSpriteCssFiles();
            RegisterScriptBlocks();
        }

        /// <summary>An unlicensed control says so before its content each time it renders.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!m_licensed)
                writer.Write("<div class=\"dx-license-notice\">" + GetType().Name + " is not licensed.</div>");
            base.Render(writer);
        }

        protected override void RenderClientObjectScript(HtmlTextWriter writer)
        {
            if (!EnableClientSideAPI || !HasFunctionalityScripts() || string.IsNullOrEmpty(GetClientObjectClassName()))
                return;
            writer.Write("<script type=\"text/javascript\">window['" + ClientID + "'] = new " + GetClientObjectClassName() + "('" + ClientID + "', "
                + HtmlConvertor.ToJSON(GetClientObjectProperties()).Replace("</", "<\\/") + ");</script>");
        }

        protected override void TrackViewState()
        {
            base.TrackViewState();
            foreach (IStateManager nested in GetStateManagedObjects())
                if (nested != null)
                    nested.TrackViewState();
        }

        protected override object SaveViewState()
        {
            IStateManager[] nested = GetStateManagedObjects();
            return new object[] { base.SaveViewState(), nested.Select(s => s == null ? null : s.SaveViewState()).ToArray() };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] parts = savedState as object[];
            if (parts == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(parts[0]);
            IStateManager[] nested = GetStateManagedObjects();
            object[] states = (object[])parts[1];
            for (int i = 0; i < nested.Length && i < states.Length; i++)
                if (nested[i] != null)
                    nested[i].LoadViewState(states[i]);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            LoadClientObjectState(postCollection);
            return LoadPostData(postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            LoadClientObjectState(Request == null ? null : Request.Form);
            RaisePostBackEvent(eventArgument);
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            LoadClientObjectState(Request == null ? null : Request.Form);
            RaiseCallbackEvent(eventArgument);
            m_callbackResult = GetCallbackResult();
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return m_callbackResult as string ?? HtmlConvertor.ToJSON(m_callbackResult);
        }

        /// <summary>Runs one callback as the page would: the client state, the argument, then the result as text.</summary>
        public string PerformCallback(NameValueCollection postCollection, string eventArgument)
        {
            LoadClientObjectState(postCollection);
            ICallbackEventHandler handler = this;
            handler.RaiseCallbackEvent(eventArgument);
            return handler.GetCallbackResult();
        }
    }

    /// <summary>A web control bound to data through named data helpers.</summary>
    public abstract class ASPxDataWebControl : ASPxWebControl
    {
        private DataContainer m_dataContainer;

        protected ASPxDataWebControl() { }

        protected internal DataContainer DataContainer
        {
            get
            {
                if (m_dataContainer == null)
                {
                    m_dataContainer = new DataContainer();
                    RegisterDataHelpers();
                }
                return m_dataContainer;
            }
        }

        public virtual string DataMember { get; set; }
        public virtual object DataSource { get; set; }
        public virtual string DataSourceID { get; set; }

        protected virtual DataHelperBase CreateDataHelper(string name) { return new DataHelper(this, name); }
        protected virtual void RegisterDataHelpers() { DataContainer.RegisterDataHelper(CreateDataHelper("")); }

        protected internal virtual void PerformDataBinding(string dataHelperName, IEnumerable data) { }

        protected internal void PerformSelect(string dataHelperName)
        {
            DataContainer[dataHelperName].PerformSelect();
        }

        protected internal DataSourceView GetData(string dataHelperName)
        {
            return DataContainer[dataHelperName].GetView();
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            foreach (DataHelperBase helper in DataContainer.Helpers)
                helper.PerformSelect();
        }
    }

    /// <summary>
    /// DevExpress's ASPxHiddenField keeps named values, through members such as Add, Get and Set,
    /// and carries them between server and client. This stub adds nothing to ASPxWebControl, so it
    /// stores no values, and because GetClientObjectClassName stays empty it renders no client
    /// object script.
    /// </summary>
    public class ASPxHiddenField : ASPxWebControl { }
    /// <summary>
    /// DevExpress's ASPxPageControl is a tab control with a TabPages collection. This stub has no
    /// pages and no client object class, so it renders only its empty root div, preceded by the
    /// licence notice when the control is not licensed.
    /// </summary>
    public class ASPxPageControl : ASPxWebControl { }
}

namespace DevExpress.Web.Internal
{
    /// <summary>The data helpers of a data control, by name.</summary>
    public class DataContainer
    {
        private readonly Dictionary<string, DataHelperBase> m_helpers = new Dictionary<string, DataHelperBase>();

        public void RegisterDataHelper(DataHelperBase helper) { m_helpers[helper.Name] = helper; }
        public DataHelperBase this[string name] { get { DataHelperBase h; return m_helpers.TryGetValue(name, out h) ? h : null; } }
        internal IEnumerable<DataHelperBase> Helpers { get { return m_helpers.Values; } }
    }

    /// <summary>One named data source of a data control: an IDataSource, one found by DataSourceID, or an enumerable.</summary>
    public class DataHelperBase
    {
        public DataHelperBase(ASPxDataWebControl control, string name)
        {
            Control = control;
            Name = name;
        }

        public ASPxDataWebControl Control { get; private set; }
        public string Name { get; private set; }
        public string DataMember { get; set; }
        public object DataSource { get; set; }
        public string DataSourceID { get; set; }

        protected virtual void ConnectToData() { }

        protected IDataSource GetDataSource()
        {
            IDataSource source = DataSource as IDataSource;
            if (source == null && !string.IsNullOrEmpty(DataSourceID))
            {
                for (Control container = Control.NamingContainer ?? Control.Page; container != null && source == null; container = container.NamingContainer)
                    source = container.FindControl(DataSourceID) as IDataSource;
                if (source == null && Control.Page != null)
                    source = Control.Page.FindControl(DataSourceID) as IDataSource;
            }
            return source;
        }

        internal DataSourceView GetView()
        {
            ConnectToData();
            IDataSource source = GetDataSource();
            return source == null ? null : source.GetView(DataMember ?? "");
        }

        /// <summary>Selects the data and always hands it to PerformDataBinding, null when no source is set.</summary>
        internal void PerformSelect()
        {
            DataSourceView view = GetView();
            if (view != null)
                view.Select(DataSourceSelectArguments.Empty, data => Control.PerformDataBinding(Name, data));
            else
                Control.PerformDataBinding(Name, DataSource as IEnumerable);
        }
    }

    public class DataHelper : DataHelperBase
    {
        public DataHelper(ASPxDataWebControl control, string name) : base(control, name) { }
    }
}
