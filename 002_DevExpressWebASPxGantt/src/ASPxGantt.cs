/*
 * Server control that loads four data sets (tasks, dependencies, resources and resource
 * assignments) through named data helpers, turns each into a typed list, and sends them with its
 * settings to a client-side script object. The constructor builds the helpers and settings
 * objects, and RegisterDataHelpers registers one data helper per set, keyed by the name constants.
 * PerformDataBinding receives a helper name with its rows and routes them to the matching Load
 * method, which fills the list; loading tasks also rebuilds TaskTree and resets the control
 * hierarchy. On a postback or callback, ApplyPostData first reads client-side changes from the
 * client object state, then a command built from the argument string runs. GetCallbackResult
 * returns either that command's result or the rendered dialog named in the client state. Public
 * events are stored in the Events list under static keys and fired by the internal Raise methods.
 */
namespace DevExpress.Web.ASPxGantt {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;
    using DevExpress.Utils;
    using DevExpress.Utils.Design;
    using DevExpress.Web.ASPxGantt.Internal;
    using DevExpress.Web.Data;
    using DevExpress.Web.Design;
    using DevExpress.Web.FormLayout.Internal.RuntimeHelpers;
    using DevExpress.Web.Internal;

    /// <summary>
    /// Represents the gantt class.
    /// </summary>
    [
    ToolboxTabName("DX.20.1: Data & Analytics"),
    Designer("DevExpress.Web.ASPxGantt.Design.ASPxGanttDesigner, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a"),
    DXClientDocumentationProviderWeb("ASPxGantt"),
    DXWebToolboxItem(true),
    LicenseProvider(typeof(ASPxGanttLicenseProvider)),
    ToolboxBitmap(typeof(GanttToolboxBitmapAccess), "ASPxGantt.bmp")
    ]
    public class ASPxGantt : ASPxDataWebControl, IControlDesigner, IDialogUtilsOwner, IParentSkinOwner, ISkinOwner, IPropertiesOwner {
        /// <summary>
        /// Key in the client object state whose Hashtable holds values changed on the client;
        /// ApplyPostData hands that table to DataUpdateHelper.LoadClientChangedData before any
        /// command runs.
        /// </summary>
        internal const string ClientChangedDataKey = "batchEditClientModifiedValues";
        /// <summary>
        /// The four helper names act as DataContainer keys, as PerformSelect arguments and as
        /// PerformDataBinding switch cases, so each set is identified by the same constant in all
        /// three places.
        /// </summary>
        internal const string TasksDataHelperName = "Tasks";
        internal const string DependenciesDataHelperName = "Dependencies";
        internal const string ResourcesDataHelperName = "Resources";
        internal const string ResourceAssignmentsDataHelperName = "ResourceAssignments";
        /// <summary>
        /// Embedded resource names are built by joining prefixes, so ScriptResourceName is
        /// GanttResourcePath, then "Scripts.", then "Gantt.js"; renaming a prefix changes every
        /// name derived from it.
        /// </summary>
        internal const string GanttResourcePath = "DevExpress.Web.ASPxGantt.";
        internal const string ResourceImagesPath = GanttResourcePath + "Images.";
        internal const string GanttResourceScriptsPath = GanttResourcePath + "Scripts.";
        internal const string ScriptResourceName = GanttResourceScriptsPath + "Gantt.js";
        internal const string DialogsScriptResourceName = GanttResourceScriptsPath + "Dialogs.js";
        internal const string GanttCoreScriptResourceName = GanttResourceScriptsPath + "GanttCore.js";
        internal const string GanttDataUpdateDispatcherScriptResourceName = GanttResourceScriptsPath + "DataUpdateDispatcher.js";
        internal const string GanttTreeListScriptResourceName = GanttResourceScriptsPath + "TreeList.js";
        internal const string LocalizationScriptResourceName = GanttResourceScriptsPath + "Localization.js";
        /// <summary>
        /// CSS resources use their own prefix, so GanttDefaultCssName is GanttCssPath followed by
        /// "Default.css"; the SVG sprite image sits under the images prefix while its CSS sits
        /// under this one.
        /// </summary>
        internal const string GanttCssPath = "DevExpress.Web.ASPxGantt.Css.";
        internal const string GanttDefaultCssName = GanttCssPath + "Default.css";
        internal const string GanttCoreSystemCssName = GanttCssPath + "System_GanttCore.css";
        internal const string GanttSystemCssName = GanttCssPath + "System.css";
        internal const string SVGSpriteImageResource = ResourceImagesPath + "SVGSprite.svg";
        internal const string SVGSpriteCssResource = GanttCssPath + "SVGSprite.css";
        internal const string GanttDialogContainerID = "GTDC";
        internal const string GanttPopupMenuContainerID = "GTPUM";
        internal const string GanttMenuContainerID = "GTM";
        /// <summary>
        /// Returned by GetSkinControlName to select this control's skin.
        /// </summary>
        internal const string GanttSkinControlName = "Gantt";

        /// <summary>
        /// Each key is a distinct object used only for its identity in the per-instance Events
        /// list. Because the keys are static, every gantt instance uses the same keys, while
        /// handlers stay separate per instance.
        /// </summary>
        static readonly object
            EventGanttDataUpdate = new object(),
            EventTaskUpdated = new object(),
            EventTaskDeleted = new object(),
            EventTaskInserted = new object(),
            EventDependencyDeleted = new object(),
            EventDependencyInserted = new object(),
            EventResourceInserted = new object(),
            EventResourceUpdated = new object(),
            EventResourceDeleted = new object(),
            EventResourceAssignmentDeleted = new object(),
            EventResourceAssignmentInserted = new object();

        /// <summary>
        /// Backing field for CurrentDialogForm; CreateDialogs fills it during
        /// CreateControlHierarchy, and it stays null in design mode or when the client state names
        /// no dialog.
        /// </summary>
        Control currentDialogForm;

        /// <summary>
        /// Filled by the Load methods during data binding and null until the matching helper has
        /// been selected; PrepareDataForCiient treats null and empty the same and selects again.
        /// Tasks also serves as TreeListData and as the lookup source for inserted tasks' parents.
        /// </summary>
        protected internal List<GanttTask> Tasks;
        protected internal List<GanttDependency> Dependencies;
        protected internal List<GanttResource> Resources;
        protected internal List<GanttResourceAssignment> ResourceAssignments;

        /// <summary>
        /// The factories called here are virtual and run before any subclass constructor body, so
        /// an override of CreateDataUpdateHelper or CreateMappings cannot rely on fields the
        /// subclass sets in its own constructor.
        /// </summary>
        public ASPxGantt()
            : base() {
            this.DataUpdateHelper = this.CreateDataUpdateHelper();
            this.RenderHelper = new GanttRenderHelper(this);
            this.CallbackHelper = new GanttCallbackHelper(this);
            // Callbacks are switched on so client requests reach RaiseCallbackEvent and
            // GetCallbackResult.
            this.EnableCallBacksInternal = true;
            this.Mappings = CreateMappings();
            this.WorkTimeRules = new WorkTimeRulesCollection(this);
            this.SettingsStripLine = new GanttStripLineSettings(this);
            this.SettingsGanttView = new GanttViewSettings(this);
            this.SettingsEditing = new GanttEditingSettings(this);
            this.SettingsTaskList = new GanttTaskListSettings(this);
            this.SettingsValidation = new GanttValidationSettings(this);
            this.SettingsToolbar = new GanttToolbarSettings(this);
            this.SettingsLoadingPanel.Delay = 0;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Styles"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public new GanttStyles Styles {
            // The explicit cast expects StylesInternal to be a GanttStyles, which CreateStyles
            // below supplies; an override of CreateStyles that returns another type would make
            // this getter throw InvalidCastException.
            get { return (GanttStyles)base.StylesInternal; }
        }

        /// <summary>
        /// Provides access to the object that contains a set of gantt's properties mappings.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Data"), AutoFormatDisable, MergableProperty(false), NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Description("Provides access to the object that contains a set of gantt's properties mappings.")]
        public GanttMappings Mappings { get; private set; }

        /// <summary>
        /// Gets the object containing arbitrary data that is associated with this gantt.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), AutoFormatDisable] 
        [Category("Client-Side"), Description("Enables you to supply any server data that can then be parsed on the client.")]
        public Dictionary<string, object> JSProperties {
            // Returns the same dictionary as JSPropertiesInternal, which GetCustomJSProperties
            // passes to the CustomJSProperties event arguments, so entries added here or by
            // handlers reach the client only when the resulting collection is non-empty.
            get {
                return JSPropertiesInternal;
            }
        }

        /// <summary>
        /// Null until CreateControlHierarchy runs; GetTreeListCallbackResult reads its TreeList
        /// after recreating the hierarchy, so it always sees the freshly built control.
        /// </summary>
        protected GanttControl MainControl { get; private set; }

        /// <summary>
        /// The main control is added before the base children and the dialogs are created last, so
        /// the order of the Controls collection follows this call order. Design mode gets a
        /// separate design-time control built on the same RenderHelper.
        /// </summary>
        protected override void CreateControlHierarchy() {
            this.MainControl = DesignMode ? new GanttControlDesignTime(RenderHelper) : new GanttControl(RenderHelper);
            this.Controls.Add(MainControl);
            base.CreateControlHierarchy();

            CreateDialogs();
        }

        protected virtual GanttDataUpdateHelper CreateDataUpdateHelper() {
            return new GanttDataUpdateHelper(this);
        }

        /// <summary>
        /// A dialog is built only at run time and only when the client state names one. On a
        /// callback the form is data-bound and then loads the posted values recursively into its
        /// child controls, so its editors show the values from this request.
        /// </summary>
        protected virtual void CreateDialogs() {
            if (!DesignMode && !string.IsNullOrEmpty(CurrentDialogName)) {
                CurrentDialogForm = CreateDialogFromControl(CurrentDialogName, this);
                // Page is checked for null because the control can be built without a hosting
                // page, in which case no posted values are loaded.
                if (Page != null && Page.IsCallback) {
                    CurrentDialogForm.DataBind();
                    RenderUtils.LoadPostDataRecursive(CurrentDialogForm, Request.Params, true);
                }
            }
        }

        /// <summary>
        /// The form is chosen by name in CreateDefaultForm, so an unknown name throws
        /// ArgumentException before anything is prepared. Forms that implement IDialogUserControl
        /// get this gantt through Initialize before PrepareUserControl attaches them to the parent.
        /// </summary>
        protected internal Control CreateDialogFromControl(string dialogName, WebControl parent) {
            Control form = CreateDefaultForm(dialogName);
            (form as IDialogUserControl)?.Initialize(this);
            PrepareUserControl(form, parent, dialogName, true);
            return form;
        }

        /// <summary>
        /// Set in RaiseCallbackEvent and read in GetCallbackResult, so GetCallbackResult depends on
        /// RaiseCallbackEvent having run for the same request.
        /// </summary>
        protected GanttCallbackArgsReader CallbackArgumentsReader { get; set; }
        protected internal GanttDataUpdateHelper DataUpdateHelper { get; private set; }
        protected internal GanttRenderHelper RenderHelper { get; private set; }
        protected internal GanttCallbackHelper CallbackHelper { get; private set; }
        /// <summary>
        /// Hands out the Tasks list itself, so it is null before the tasks helper is selected and
        /// changes when LoadTasksData replaces the list.
        /// </summary>
        protected internal object TreeListData {
            get {
                return this.Tasks;
            }
        }

        protected internal virtual TreeListInitializer CreateTreeListInitializer() {
            return new TreeListInitializer(this);
        }
        protected Control CurrentDialogForm {
            get { return currentDialogForm; }
            set { currentDialogForm = value; }
        }

        /// <summary>
        /// Read from the "currentDialog" entry of the client object state; its value must be one of
        /// the names CreateDefaultForm recognizes, such as "taskeditdialog".
        /// </summary>
        protected string CurrentDialogName {
            get {
                return GetClientObjectStateValue<string>("currentDialog");
            }
        }

        /// <summary>
        /// Virtual factory called once from the constructor; the mappings it returns are sent to
        /// the client only when editing is enabled.
        /// </summary>
        protected virtual GanttMappings CreateMappings() {
            return new GanttMappings(this);
        }

        protected override string GetSkinControlName() {
            return GanttSkinControlName;
        }
        /// <summary>
        /// Registers the base system CSS first, then the gantt system sheet, then the core system
        /// sheet, in that order.
        /// </summary>
        protected override void RegisterSystemCssFile() {
            base.RegisterSystemCssFile();
            ResourceManager.RegisterCssResource(Page, typeof(ASPxGantt), GanttSystemCssName);
            ResourceManager.RegisterCssResource(Page, typeof(ASPxGantt), GanttCoreSystemCssName);
        }
        /// <summary>
        /// Does not call the base method, so only the gantt's default sheet is registered for the
        /// default render.
        /// </summary>
        protected override void RegisterDefaultRenderCssFile() {
            ResourceManager.RegisterCssResource(this.Page, typeof(ASPxGantt), GanttDefaultCssName);
        }
        /// <summary>
        /// Scripts are registered in the listed order: shared utility scripts, grid helper scripts,
        /// tree list scripts, and finally the gantt's own scripts.
        /// </summary>
        protected override void RegisterIncludeScripts() {
            base.RegisterIncludeScripts();

            this.RegisterDialogUtilsScripts();
            this.RegisterScrollUtilsScripts();
            this.RegisterDragAndDropUtilsScripts();
            this.RegisterOfficeUtilsScripts();
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.HelperBase.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Table.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Scrolling.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.NavigationHelper.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.BatchEditing.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.CellFocus.js");
            RegisterIncludeScript(typeof(ASPxWebControl), "DevExpress.Web.Scripts.Grid.Helpers.Resizing.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.TableHelper.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.ColumnResizing.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.Scrolling.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.CellFocus.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.BatchEditing.js");
            RegisterIncludeScript(typeof(ASPxTreeList.ASPxTreeList), "DevExpress.Web.ASPxTreeList.Scripts.TreeList.js");
            RegisterIncludeScript(typeof(ASPxGantt), ScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttCoreScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), DialogsScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttDataUpdateDispatcherScriptResourceName);
            RegisterIncludeScript(typeof(ASPxGantt), GanttTreeListScriptResourceName);
            // Localization goes either here as an include script or in RegisterScriptBlocks as
            // script blocks; both tests use the same flag with opposite meaning, so exactly one of
            // the two paths registers it.
            if(!RenderUtils.RegisterLocalizationResourcesAsScriptBlocks) {
                RegisterIncludeScript(typeof(ASPxGantt), LocalizationScriptResourceName);
            }
        }

        /// <summary>
        /// Functionality scripts are emitted only while the control is enabled.
        /// </summary>
        protected override bool HasFunctionalityScripts() {
            return IsEnabled();
        }
        /// <summary>
        /// The loading div is rendered only when editing is enabled.
        /// </summary>
        protected override bool HasLoadingDiv() {
            return SettingsEditing.Enabled;
        }
        /// <summary>
        /// Must match the class name defined by the client scripts, because the client object is
        /// created under this name.
        /// </summary>
        protected override string GetClientObjectClassName() { return "ASPxClientGantt"; }
        protected override void GetCreateClientObjectProperties(IDictionary properties) {
            base.GetCreateClientObjectProperties(properties);
            AppendGanttClientInfo(properties);
        }

        /// <summary>
        /// The client model info is always sent, while mappings are sent only with editing enabled,
        /// so a client with editing switched off receives no field mappings.
        /// </summary>
        protected internal virtual void AppendGanttClientInfo(IDictionary properties) {
            properties["clientModelInfo"] = this.DataUpdateHelper.CreateClientModelInfo();
            if (SettingsEditing.Enabled) {
                properties["mappings"] = Mappings.ToClient();
            }
            AppendGanttSettingsClientInfo(properties);
        }
        /// <summary>
        /// The "ganttViewSettings" entry sent here is the same key ApplyPostData reads back, so
        /// view settings round-trip through the client object state.
        /// </summary>
        protected internal virtual void AppendGanttSettingsClientInfo(IDictionary properties) {
            properties["ganttViewSettings"] = this.SettingsGanttView.GetClientInfo();
            properties["settingsEditing"] = this.SettingsEditing.GetClientInfo();
            properties["settingsValidation"] = this.SettingsValidation.GetClientInfo();
            properties["workTimeRules"] = this.WorkTimeRules.GetClientInfo();
            properties["settingsStripLines"] = this.SettingsStripLine.GetClientInfo();
        }

        /// <summary>
        /// Hidden from the designer and from IntelliSense; data is supplied through the four
        /// per-set properties below, which route to named helpers instead.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string DataMember { get; set; }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object DataSource { get; set; }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string DataSourceID { get; set; }
        /// <summary>
        /// Delegates to the helper registered under the tasks name. TasksDataHelper looks it up
        /// with an as cast, so if no GanttDataHelper is registered under that name the helper is
        /// null and this accessor throws NullReferenceException.
        /// </summary>
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue(null)]
        public virtual object TasksDataSource {
            get { return TasksDataHelper.DataSource; }
            set { TasksDataHelper.DataSource = value; }
        }

        /// <summary>
        /// HasTasksDataSource counts the set as configured when either this ID is non-empty or
        /// TasksDataSource is non-null.
        /// </summary>
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string TasksDataSourceID {
            get { return TasksDataHelper.DataSourceID; }
            set { TasksDataHelper.DataSourceID = value; }
        }

        /// <summary>
        /// The data member is not checked by HasTasksDataSource; setting only a member still leaves
        /// the set unconfigured.
        /// </summary>
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string TasksDataMember {
            get { return TasksDataHelper.DataMember; }
            set { TasksDataHelper.DataMember = value; }
        }
        /// <summary>
        /// The dependency, resource and resource assignment properties follow the same pattern as
        /// the task properties, each going to its own helper.
        /// </summary>
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue(null)]
        public virtual object DependenciesDataSource {
            get { return DependenciesDataHelper.DataSource; }
            set { DependenciesDataHelper.DataSource = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string DependenciesDataSourceID {
            get { return DependenciesDataHelper.DataSourceID; }
            set { DependenciesDataHelper.DataSourceID = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string DependenciesDataMember {
            get { return DependenciesDataHelper.DataMember; }
            set { DependenciesDataHelper.DataMember = value; }
        }
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue(null)]
        public virtual object ResourcesDataSource {
            get { return ResourcesDataHelper.DataSource; }
            set { ResourcesDataHelper.DataSource = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string ResourcesDataSourceID {
            get { return ResourcesDataHelper.DataSourceID; }
            set { ResourcesDataHelper.DataSourceID = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string ResourcesDataMember {
            get { return ResourcesDataHelper.DataMember; }
            set { ResourcesDataHelper.DataMember = value; }
        }
        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue(null)]
        public virtual object ResourceAssignmentsDataSource {
            get { return ResourceAssignmentsDataHelper.DataSource; }
            set { ResourceAssignmentsDataHelper.DataSource = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string ResourceAssignmentsDataSourceID {
            get { return ResourceAssignmentsDataHelper.DataSourceID; }
            set { ResourceAssignmentsDataHelper.DataSourceID = value; }
        }

        [Category("Data"), AutoFormatDisable]
        [Description(""), DefaultValue("")]
        public virtual string ResourceAssignmentsDataMember {
            get { return ResourceAssignmentsDataHelper.DataMember; }
            set { ResourceAssignmentsDataHelper.DataMember = value; }
        }

        /// <summary>
        /// Created in the constructor, tracked in view state through GetStateManagedObjects and
        /// sent to the client under "workTimeRules".
        /// </summary>
        [AutoFormatDisable]
        [Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public WorkTimeRulesCollection WorkTimeRules { get; private set; }

        /// <summary>
        /// The as cast yields null if ClientSideEventsInternal is not a GanttClientSideEvents;
        /// CreateClientSideEvents below supplies one.
        /// </summary>
        [Category("Client-Side"), AutoFormatDisable, MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("")]
        public GanttClientSideEvents ClientSideEvents {
            get { return ClientSideEventsInternal as GanttClientSideEvents; }
        }
        /// <summary>
        /// Specifies the Gantt's client programmatic identifier.
        /// </summary>
        [AutoFormatDisable, DefaultValue(""), Category("Client-Side"), Description("Specifies the Gantt's client programmatic identifier."), Localizable(false)]
        public string ClientInstanceName {
            get { return ClientInstanceNameInternal; }
            set { ClientInstanceNameInternal = value; }
        }

        /// <summary>
        /// Uses the base class's shared event key; RaiseCustomJSProperties casts the stored
        /// delegate to the gantt handler type, so a delegate of another type stored under that key
        /// is not invoked.
        /// </summary>
        [Category("Client-Side"), Description("")]
        public event GanttCustomJSPropertiesEventHandler CustomJSProperties {
            add { Events.AddHandler(ASPxWebControl.EventCustomJsProperties, value); }
            remove { Events.RemoveHandler(ASPxWebControl.EventCustomJsProperties, value); }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Settings"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttViewSettings SettingsGanttView { get; private set; }

        /// <summary>
        /// SettingsEditing.Enabled decides both whether the loading div is rendered and whether
        /// mappings are sent to the client.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Settings"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttEditingSettings SettingsEditing { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Settings"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttTaskListSettings SettingsTaskList { get; private set; }

        /// <summary>
        /// Its AutoUpdateParentTasks flag is read each time tasks are loaded to build TaskTree.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Settings"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttValidationSettings SettingsValidation { get; private set; }

        /// <summary>
        /// CreateDefaultToolbarItems fills this object's Items collection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Settings"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttToolbarSettings SettingsToolbar { get; private set; }

        [AutoFormatDisable]
        [Category("Settings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Description("")]
        public GanttStripLineSettings SettingsStripLine { get; private set; }

        /// <summary>
        /// Like Styles, the cast expects ImagesInternal to be the GanttImages built by
        /// CreateImages.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Images"), AutoFormatEnable, PersistenceMode(PersistenceMode.InnerProperty)]
        public new GanttImages Images { get { return (GanttImages)base.ImagesInternal; } }
        /// <summary>
        /// Fires when Gantt data is updated.
        /// </summary>
        [Category("Action"),
        Description("Fires when Gantt data is updated.")]
        public event ASPxGanttDataUpdateEventHandler DataUpdate {
            // Every event here follows the same pattern: handlers are added to and removed from
            // Events under the event's static key, and the matching Raise method fetches and casts
            // the delegate under that key.
            add { Events.AddHandler(EventGanttDataUpdate, value); }
            remove { Events.RemoveHandler(EventGanttDataUpdate, value); }
        }
        /// <summary>
        /// Fires when a user deletes a task.
        /// </summary>
        [Category("Action"),
        Description("Fires when a user deletes a task.")]
        public event ASPxDataDeletedEventHandler TaskDeleted {
            add { Events.AddHandler(EventTaskDeleted, value); }
            remove { Events.RemoveHandler(EventTaskDeleted, value); }
        }
        [Category("Action"),
        Description("")]
        public event GanttItemInsertedEventHandler TaskInserted {
            add { Events.AddHandler(EventTaskInserted, value); }
            remove { Events.RemoveHandler(EventTaskInserted, value); }
        }
        [Category("Action"),
        Description("")]
        public event ASPxDataUpdatedEventHandler TaskUpdated {
            add { Events.AddHandler(EventTaskUpdated, value); }
            remove { Events.RemoveHandler(EventTaskUpdated, value); }
        }
        /// <summary>
        /// Fires when a user deletes a dependency.
        /// </summary>
        [Category("Action"),
        Description("Fires when a user deletes a dependency.")]
        public event ASPxDataDeletedEventHandler DependencyDeleted {
            add { Events.AddHandler(EventDependencyDeleted, value); }
            remove { Events.RemoveHandler(EventDependencyDeleted, value); }
        }
        [Category("Action"),
        Description("")]
        public event GanttItemInsertedEventHandler DependencyInserted {
            add { Events.AddHandler(EventDependencyInserted, value); }
            remove { Events.RemoveHandler(EventDependencyInserted, value); }
        }
        [Category("Action"),
        Description("")]
        public event GanttItemInsertedEventHandler ResourceInserted {
            add { Events.AddHandler(EventResourceInserted, value); }
            remove { Events.RemoveHandler(EventResourceInserted, value); }
        }
        [Category("Action"),
        Description("")]
        public event ASPxDataUpdatedEventHandler ResourceUpdated {
            add { Events.AddHandler(EventResourceUpdated, value); }
            remove { Events.RemoveHandler(EventResourceUpdated, value); }
        }
        [Category("Action"),
        Description("")]
        public event ASPxDataDeletedEventHandler ResourceDeleted {
            add { Events.AddHandler(EventResourceDeleted, value); }
            remove { Events.RemoveHandler(EventResourceDeleted, value); }
        }
        [Category("Action"),
        Description("")]
        public event GanttItemInsertedEventHandler ResourceAssignmentInserted {
            add { Events.AddHandler(EventResourceAssignmentInserted, value); }
            remove { Events.RemoveHandler(EventResourceAssignmentInserted, value); }
        }
        [Category("Action"),
        Description("")]
        public event ASPxDataDeletedEventHandler ResourceAssignmentDeleted {
            add { Events.AddHandler(EventResourceAssignmentDeleted, value); }
            remove { Events.RemoveHandler(EventResourceAssignmentDeleted, value); }
        }

        /// <summary>
        /// Delegates to the toolbar item collection; call it explicitly to populate the default
        /// toolbar items.
        /// </summary>
        public void CreateDefaultToolbarItems() {
            SettingsToolbar.Items.CreateDefaultItems();
        }

        protected override ClientSideEventsBase CreateClientSideEvents() {
            return new GanttClientSideEvents();
        }
        protected override ImagesBase CreateImages() {
            return new GanttImages(this);
        }
        protected override StylesBase CreateStyles() {
            return new GanttStyles(this);
        }
        /// <summary>
        /// After the base sprites, the gantt images register their own icon sprite CSS on the page.
        /// </summary>
        protected override void RegisterIconSpriteCssFiles() {
            base.RegisterIconSpriteCssFiles();
            Images.RegisterIconSpriteCssFile(this.Page);
        }

        /// <summary>
        /// Reports SVG image support for this control.
        /// </summary>
        protected internal override bool SupportSvgImages {
            get {
                return true;
            }
        }

        /// <summary>
        /// Each call creates a new GanttDataHelper bound to this gantt under the given name; the
        /// helper properties later find it again by that name.
        /// </summary>
        protected override DataHelperBase CreateDataHelper(string name) {
            return new GanttDataHelper(this, name);
        }

        /// <summary>
        /// Registers the four helpers once each, in task, dependency, resource, resource assignment
        /// order.
        /// </summary>
        protected override void RegisterDataHelpers() {
            DataContainer.RegisterDataHelper(CreateDataHelper(TasksDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(DependenciesDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(ResourcesDataHelperName));
            DataContainer.RegisterDataHelper(CreateDataHelper(ResourceAssignmentsDataHelperName));
        }

        /// <summary>
        /// Applies the client state and then reports a change to its caller on every postback,
        /// whatever the posted data holds.
        /// </summary>
        protected override bool LoadPostData(System.Collections.Specialized.NameValueCollection postCollection) {
            ApplyPostData();
            return true;
        }

        /// <summary>
        /// A full postback runs the command built from the argument before the base handling.
        /// </summary>
        protected override void RaisePostBackEvent(string eventArgument) {
            RaiseCallbackPostBackEventCore(eventArgument);
            base.RaisePostBackEvent(eventArgument);
        }

        /// <summary>
        /// Client changes are applied before the argument is parsed, so a command sees the edited
        /// data. Only command callbacks run a command; other callbacks fall through to the dialog
        /// rendering in GetCallbackResult.
        /// </summary>
        protected override void RaiseCallbackEvent(string eventArgument) {
            ApplyPostData();
            this.CallbackArgumentsReader = new GanttCallbackArgsReader(eventArgument);
            if(this.CallbackArgumentsReader.IsCommandCallback) {
                RaiseCallbackPostBackEventCore(eventArgument);
            }
        }

        /// <summary>
        /// The command is kept in CurrentCommand so GetCallbackResult can read its result later in
        /// the same request.
        /// </summary>
        protected void RaiseCallbackPostBackEventCore(string arg) {
            CurrentCommand = GanttCommandFactory.CreateCommandByArgs(this.CallbackHelper, arg);
            CurrentCommand.Execute();
        }

        /// <summary>
        /// Returns early when there is no client state; changed data is loaded before the view
        /// settings.
        /// </summary>
        private void ApplyPostData() {
            if(this.ClientObjectState == null) return;
            DataUpdateHelper.LoadClientChangedData(GetClientObjectStateValue<Hashtable>(ClientChangedDataKey));
            SettingsGanttView.LoadFromState(GetClientObjectStateValue<Hashtable>("ganttViewSettings"));
        }

        /// <summary>
        /// The finally block ends rendering even when the command or the dialog render throws. The
        /// dialog path calls GetControlRenderResult, which opens its own nested Begin/End pair.
        /// </summary>
        protected override object GetCallbackResult() {
            BeginRendering();
            try {
                if(this.CallbackArgumentsReader.IsCommandCallback)
                    return CurrentCommand.GetCallbackResult();
                return GetDialogFormRenderResult("DialogForm");
            } finally {
                EndRendering();
            }
        }
        /// <summary>
        /// The tasks are selected again and the hierarchy is recreated so MainControl.TreeList
        /// reflects the new rows. Then each inserted task key is looked up in Tasks and its
        /// ParentID collected; for example, inserted keys [7] with task 7 under parent 3 give [3].
        /// Root tasks with a null ParentID and keys not found add nothing, and two inserted
        /// children of one parent add that parent twice.
        /// </summary>
        protected internal object GetTreeListCallbackResult() {
            this.PerformSelect(TasksDataHelperName);
            this.RecreateControlHierarchy();
            var insertedParents = new List<object>();
            foreach(var key in DataUpdateHelper.GetInsertedTaskKeys()) {
                var ins = Tasks.FirstOrDefault(t => t.ID.Equals(key));
                if(ins != null && ins.ParentID != null)
                    insertedParents.Add(ins.ParentID);
            }
            return MainControl.TreeList.GetCallbackResultForGanttDataUpdate(insertedParents);
        }

        /// <summary>
        /// The event is raised on every call, and null is returned when the resulting property
        /// collection is empty, so no empty custom property set is sent.
        /// </summary>
        protected override IDictionary<string, object> GetCustomJSProperties() {
            var e = new GanttCustomJSPropertiesEventArgs(this.JSPropertiesInternal);
            RaiseCustomJSProperties(e);
            if(e.Properties.Count > 0)
                return e.Properties;
            return null;
        }

        /// <summary>
        /// With no handler attached, nothing happens and the argument is left unchanged.
        /// </summary>
        protected void RaiseCustomJSProperties(GanttCustomJSPropertiesEventArgs e) {
            GanttCustomJSPropertiesEventHandler handler = Events[ASPxWebControl.EventCustomJsProperties] as GanttCustomJSPropertiesEventHandler;
            if(handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Set by RaiseCallbackPostBackEventCore and read by GetCallbackResult; null until a
        /// command has run in the request.
        /// </summary>
        protected internal GanttCommand CurrentCommand { get; set; }
        protected internal GanttDataHelper TasksDataHelper {
            get { return DataContainer[TasksDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper DependenciesDataHelper {
            get { return DataContainer[DependenciesDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper ResourcesDataHelper {
            get { return DataContainer[ResourcesDataHelperName] as GanttDataHelper; }
        }
        protected internal GanttDataHelper ResourceAssignmentsDataHelper {
            get { return DataContainer[ResourceAssignmentsDataHelperName] as GanttDataHelper; }
        }
        /// <summary>
        /// Each view getter returns null when its set has neither a data source object nor an ID,
        /// and otherwise asks GetData for the named helper's view.
        /// </summary>
        protected internal DataSourceView GetTasksDataSourceView() {
            if (!HasTasksDataSource())
                return null;
            return GetData(TasksDataHelperName);
        }
        protected internal DataSourceView GetDependenciesDataSourceView() {
            if (!HasDependenciesDataSource())
                return null;
            return GetData(DependenciesDataHelperName);
        }
        protected internal DataSourceView GetResourcesDataSourceView() {
            if (!HasResourcesDataSource())
                return null;
            return GetData(ResourcesDataHelperName);
        }
        protected internal DataSourceView GetResourceAssignmentsDataSourceView() {
            if (!HasResourceAssignmentsDataSource())
                return null;
            return GetData(ResourceAssignmentsDataHelperName);
        }
        protected internal virtual bool HasTasksDataSource() {
            return TasksDataSource != null || !string.IsNullOrEmpty(TasksDataSourceID);
        }
        protected internal virtual bool HasDependenciesDataSource() {
            return DependenciesDataSource != null || !string.IsNullOrEmpty(DependenciesDataSourceID);
        }
        protected internal virtual bool HasResourcesDataSource() {
            return ResourcesDataSource != null || !string.IsNullOrEmpty(ResourcesDataSourceID);
        }
        protected internal virtual bool HasResourceAssignmentsDataSource() {
            return ResourceAssignmentsDataSource != null || !string.IsNullOrEmpty(ResourceAssignmentsDataSourceID);
        }
        /// <summary>
        /// Rebuilt from the task list each time tasks are loaded.
        /// </summary>
        protected internal GanttTaskTree TaskTree { get; set; }

        /// <summary>
        /// Selects all four sets in task, dependency, resource, resource assignment order.
        /// </summary>
        protected internal void PerformSelectAll() {
            this.PerformSelect(TasksDataHelperName);
            this.PerformSelect(DependenciesDataHelperName);
            this.PerformSelect(ResourcesDataHelperName);
            this.PerformSelect(ResourceAssignmentsDataHelperName);
        }
        protected internal void PerformSelectTasks() {
            this.PerformSelect(TasksDataHelperName);
        }
        /// <summary>
        /// Selects only the sets that are null or empty, so loaded sets are not queried again,
        /// while an empty data source is queried on every call. EnsureChildControls follows the
        /// task select because LoadTasksData resets the control hierarchy.
        /// </summary>
        protected internal void PrepareDataForCiient() {
            if (this.Tasks == null || this.Tasks.Count == 0) {
                this.PerformSelectTasks();
                EnsureChildControls();
            }

            if (this.Dependencies == null || this.Dependencies.Count == 0) {
                this.PerformSelect(DependenciesDataHelperName);
            }

            if(this.Resources == null || this.Resources.Count == 0) {
                this.PerformSelect(ResourcesDataHelperName);
            }

            if(this.ResourceAssignments == null || this.ResourceAssignments.Count == 0) {
                this.PerformSelect(ResourceAssignmentsDataHelperName);
            }
        }

        /// <summary>
        /// Any other helper name throws a plain Exception whose message is that name.
        /// </summary>
        protected internal override void PerformDataBinding(string dataHelperName, IEnumerable data) {
            switch(dataHelperName) {
                case TasksDataHelperName:
                    LoadTasksData(data);
                    break;
                case DependenciesDataHelperName:
                    LoadDependenciesData(data);
                    break;
                case ResourcesDataHelperName:
                    LoadResourcesData(data);
                    break;
                case ResourceAssignmentsDataHelperName:
                    LoadResourceAssignmentsData(data);
                    break;
                default:
                    throw new Exception(dataHelperName);
            }
        }

        /// <summary>
        /// The rows become GanttTask objects, the task tree is built using the
        /// AutoUpdateParentTasks flag, and the hierarchy is reset because the rendered tree list
        /// depends on the task list.
        /// </summary>
        void LoadTasksData(IEnumerable source) {
            this.Tasks = DataUpdateHelper.LoadTasks(source);
            this.TaskTree = GanttTaskTree.Create(this.Tasks, this.SettingsValidation.AutoUpdateParentTasks);
            this.ResetControlHierarchy();
        }
        /// <summary>
        /// The dependency, resource and assignment loads only replace their list and touch no tree
        /// or control hierarchy.
        /// </summary>
        void LoadDependenciesData(IEnumerable source) {
            this.Dependencies = DataUpdateHelper.LoadDependencies(source);
        }
        void LoadResourcesData(IEnumerable source) {
            this.Resources = DataUpdateHelper.LoadResources(source);
        }
        void LoadResourceAssignmentsData(IEnumerable source) {
            this.ResourceAssignments = DataUpdateHelper.LoadResourceAssignments(source);
        }
        /// <summary>
        /// Changes only through SetTaskIdOrder and stays null until that is called.
        /// </summary>
        protected internal IEnumerable<object> TaskIdOrder { get; private set; }

        protected internal void SetTaskIdOrder(IEnumerable<object> order) {
            TaskIdOrder = order;
        }
        /// <summary>
        /// Each Raise method does nothing when no handler is attached for its key.
        /// </summary>
        protected internal void RaiseGanttDataUpdate(GanttDataUpdateEventArgs e) {
            ASPxGanttDataUpdateEventHandler handler = Events[EventGanttDataUpdate] as ASPxGanttDataUpdateEventHandler;
            if(handler != null) handler(this, e);
        }

        protected internal void RaiseTaskInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventTaskInserted] as GanttItemInsertedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseTaskUpdated(ASPxDataUpdatedEventArgs e) {
            var handler = Events[EventTaskUpdated] as ASPxDataUpdatedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseTaskDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventTaskDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseDependencyInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventDependencyInserted] as GanttItemInsertedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseDependencyDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventDependencyDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseResourceInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventResourceInserted] as GanttItemInsertedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseResourceUpdated(ASPxDataUpdatedEventArgs e) {
            var handler = Events[EventResourceUpdated] as ASPxDataUpdatedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseResourceDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventResourceDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseResourceAssignmentInserted(GanttItemInsertedEventArgs e) {
            GanttItemInsertedEventHandler handler = Events[EventResourceAssignmentInserted] as GanttItemInsertedEventHandler;
            if(handler != null) handler(this, e);
        }
        protected internal void RaiseResourceAssignmentDeleted(ASPxDataDeletedEventArgs e) {
            var handler = Events[EventResourceAssignmentDeleted] as ASPxDataDeletedEventHandler;
            if(handler != null) handler(this, e);
        }

        /// <summary>
        /// Merges the base state objects with eight gantt objects: Mappings, WorkTimeRules and the
        /// six settings objects, passed in the listed order.
        /// </summary>
        protected override IStateManager[] GetStateManagedObjects() {
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
                Mappings, WorkTimeRules, SettingsStripLine, SettingsGanttView, SettingsEditing, SettingsTaskList, SettingsValidation, SettingsToolbar);
        }
        /// <summary>
        /// Names the designer type the control reports through IControlDesigner.
        /// </summary>
        string IControlDesigner.DesignerType {
            get { return "DevExpress.Web.ASPxGantt.Design.GanttCommonFormDesigner"; }
        }
        /// <summary>
        /// Ignores the name and returns the dialog built in CreateDialogs; a subclass can override
        /// it to pick a control by name.
        /// </summary>
        protected virtual Control GetCurrentDialogControl(string dialogName) {
            return CurrentDialogForm;
        }
        protected object GetDialogFormRenderResult(string dialogName) {
            return GetControlRenderResult(GetCurrentDialogControl(dialogName));
        }
        /// <summary>
        /// Returns an empty string when the control is null, for example when no dialog was named
        /// in the client state.
        /// </summary>
        protected string GetControlRenderResult(Control control) {
            string renderResult = "";

            BeginRendering();
            try {
                if(control != null)
                    renderResult = RenderUtils.GetRenderResult(control);
            } finally {
                EndRendering();
            }
            return renderResult;
        }

        /// <summary>
        /// The culture info script is always registered, and localization is registered as blocks
        /// only when the flag is set, which complements RegisterIncludeScripts.
        /// </summary>
        protected override void RegisterScriptBlocks() {
            base.RegisterScriptBlocks();
            RegisterCultureInfoScript();
            if(RenderUtils.RegisterLocalizationResourcesAsScriptBlocks)
                RegisterCustomWebResourceHandlersAsScriptBlocks(new GanttLocalizationCustomWebResourceHandlerProvider(), "");
        }

        /// <summary>
        /// Names must match exactly, including case; an unknown name throws ArgumentException with
        /// no message.
        /// </summary>
        protected Control CreateDefaultForm(string formName) {
            switch (formName) {
                case "alertdialog":
                    return new Forms.ConstraintViolation();
                case "taskeditdialog":
                    return new Forms.TaskEditForm();
                case "confirmationdialog":
                    return new Forms.Message();
                case "resourcesdialog":
                    return new Forms.ResourcesForm();
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Created lazily on first access through the virtual CreateDialogUtils, then reused for
        /// this control's lifetime.
        /// </summary>
        IDialogUtils dialogUtils;
        protected internal DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtils DialogUtils {
            get {
                return dialogUtils ?? (dialogUtils = CreateDialogUtils());
            }
        }
        /// <summary>
        /// Returns the same lazily created instance as DialogUtils.
        /// </summary>
        DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtils DevExpress.Web.FormLayout.Internal.RuntimeHelpers.IDialogUtilsOwner.GetDialogUtils() {
            return this.DialogUtils;
        }

        protected virtual IDialogUtils CreateDialogUtils() {
            return new GanttDialogUtils(this);
        }

        /// <summary>
        /// Picks the last date-time column whose field matches the mapped start field, so if two
        /// columns are bound to it the later one wins; returns null when none matches.
        /// </summary>
        protected internal DateEditProperties GetStartEditProperties() {
            GanttDateTimeColumn startEditor = this.SettingsTaskList.Columns.OfType<GanttDateTimeColumn>().LastOrDefault(c => c.FieldName == Mappings.Task.Start);
            if (startEditor == null)
                return null;
            return startEditor.PropertiesDateEdit;
        }
        /// <summary>
        /// Same lookup as the start editor, using the mapped end field.
        /// </summary>
        protected internal DateEditProperties GetEndEditProperties() {
            GanttDateTimeColumn endEditor = this.SettingsTaskList.Columns.OfType<GanttDateTimeColumn>().LastOrDefault(c => c.FieldName == Mappings.Task.End);
            if (endEditor == null)
                return null;
            return endEditor.PropertiesDateEdit;
        }
        /// <summary>
        /// Matches any GanttDataColumn bound to the mapped progress field, takes the last match,
        /// and returns its generic edit properties, or null if none matches.
        /// </summary>
        protected internal EditPropertiesBase GetProgressEditProperties() {
            GanttDataColumn editor = this.SettingsTaskList.Columns.OfType<GanttDataColumn>().LastOrDefault(c => c.FieldName == Mappings.Task.Progress);
            if (editor == null)
                return null;
            return editor.PropertiesEdit;
        }
    }
}
