// Stand-in for the DevExpress.Web.Internal helpers that 002 and 005 use (JSON, rendering, data and
// view-state utilities, the dialog control provider): written from the callers, only the members
// they use. JSON is Newtonsoft.Json's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DevExpress.Web.Internal
{
    /// <summary>
    /// Supplies the internal interfaces and helpers that dialog and grid controls call, built on
    /// System.Web controls and Newtonsoft.Json. HtmlConvertor writes dates as ISO strings. When it
    /// reads JSON back, objects become Hashtable, arrays become ArrayList, integers within Int32
    /// range become int and larger integers become long. RenderUtils builds divs, tables and labels
    /// and merges CSS classes without duplicates. It also walks a control tree, passing posted
    /// values to each post-data reader whose UniqueID was posted, and raises change events only
    /// when asked to. DialogControlProvider keeps one factory per type and optional name: its
    /// subclass's RegisterKnownTypes runs once, on the first CreateControl call, a later
    /// registration under the same key replaces the earlier one, and an unknown key throws
    /// ArgumentException. DialogTableView puts each given control in its own table row.
    /// </summary>
    public interface ISkinOwner { }
    public interface IParentSkinOwner { }
    public interface IWebControlObject { }
    public interface IDataColumnAdapter { }
    public interface IWebGridDataColumnBase { string FieldName { get; } }
    public interface IControlDesigner { string DesignerType { get; } }
    public interface IWebColumnsOwner { void OnColumnCollectionChanged(); }
    public interface IDateEditIDResolver
    {
        string GetDateEditIdByDataItemName(string dataItemName);
        string[] GetPossibleDataItemNames();
    }
    public interface ICustomWebResourceHandlerProvider
    {
        void RegisterCustomWebResourceHandlers(Dictionary<string, DevExpress.Utils.Function<string, string>> handlers);
    }

    public enum MenuSamplesFlags { None = 0, PopupMenuFeaturesGanttSet = 1 }

    public interface IPopupMenuExt { MenuSamplesFlags AvailableItemsFeatures { get; set; } }

    public class ASPxPopupMenuExt : ASPxPopupMenu, IPopupMenuExt
    {
        public ASPxPopupMenuExt() { }
        public MenuSamplesFlags AvailableItemsFeatures { get; set; }
    }

    /// <summary>A read-only wrapper of another data source.</summary>
    public class ReadOnlyDataSource : IDataSource
    {
        private readonly IDataSource m_source;

        public ReadOnlyDataSource(IDataSource source) { m_source = source; }

        public event EventHandler DataSourceChanged { add { } remove { } }
        public DataSourceView GetView(string viewName) { return m_source.GetView(viewName); }
        public ICollection GetViewNames() { return m_source.GetViewNames(); }
    }

    public class BrowserPlatform
    {
        public bool IsTouchUI { get; internal set; }
    }

    public class BrowserInfo
    {
        private readonly BrowserPlatform m_platform = new BrowserPlatform();
        public BrowserPlatform Platform { get { return m_platform; } }
    }

    public static class ClientIDHelper
    {
        public static string GenerateClientID(Control control, string baseClientID) { return baseClientID; }
        public static void UpdateClientIDMode(Control control) { control.ClientIDMode = ClientIDMode.AutoID; }
    }

    public static class CommonUtils
    {
        /// <summary>"TaskStartDate" gives "Task Start Date".</summary>
        public static string SplitPascalCaseString(string s)
        {
            return string.IsNullOrEmpty(s) ? s : Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }
    }

    public static class DataUtils
    {
        public static string FixFloatingPoint(string value, CultureInfo culture)
        {
            string separator = culture.NumberFormat.NumberDecimalSeparator;
            return value.Replace(",", separator).Replace(".", separator);
        }

        /// <summary>A field of a row (data row view, dictionary or object property); the default, or an exception when required, if it is missing.</summary>
        public static object GetFieldValue(object item, string fieldName, bool required, bool designMode, object defaultValue)
        {
            if (item == null || string.IsNullOrEmpty(fieldName))
                return defaultValue;
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(item).Find(fieldName, true);
            if (descriptor != null)
            {
                object value = descriptor.GetValue(item);
                return value is DBNull ? null : value;
            }
            IDictionary dictionary = item as IDictionary;
            if (dictionary != null && dictionary.Contains(fieldName))
                return dictionary[fieldName] is DBNull ? null : dictionary[fieldName];
            if (required && !designMode)
                throw new ArgumentException("The field '" + fieldName + "' was not found in the data source.");
            return defaultValue;
        }

        public static bool IsFloatType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(float) || t == typeof(double) || t == typeof(decimal);
        }

        public static string[] MergeStringArrays(string[] a, string[] b)
        {
            return (a ?? new string[0]).Concat(b ?? new string[0]).Distinct().ToArray();
        }
    }

    /// <summary>JSON as the client script reads it: dictionaries with any keys, dates, and Hashtables with Int32 for small numbers when read back.</summary>
    public static class HtmlConvertor
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };

        public static string ToJSON(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T FromJSON<T>(string json)
        {
            return (T)FromToken(JToken.Parse(json));
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                        table[property.Name] = FromToken(property.Value);
                    return table;
                case JTokenType.Array:
                    return new ArrayList(token.Select(FromToken).ToList());
                case JTokenType.Integer:
                    long number = token.Value<long>();
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public class InternalTable : Table
    {
        public BorderCollapse BorderCollapse { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (BorderCollapse == BorderCollapse.Separate)
                writer.AddStyleAttribute("border-collapse", "separate");
        }
    }

    public static class RenderUtils
    {
        private static readonly BrowserInfo m_browser = new BrowserInfo();

        public static BrowserInfo Browser { get { return m_browser; } }
        public static bool RegisterLocalizationResourcesAsScriptBlocks { get; set; }

        public static void AppendDefaultDXClassName(WebControl control, string className)
        {
            if (string.IsNullOrEmpty(className))
                return;
            List<string> classes = (control.CssClass ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!classes.Contains(className))
                classes.Add(className);
            control.CssClass = string.Join(" ", classes);
        }

        public static void AssignAttributes(WebControl from, WebControl to)
        {
            to.ToolTip = from.ToolTip;
            to.TabIndex = from.TabIndex;
            to.AccessKey = from.AccessKey;
            foreach (string key in from.Attributes.Keys)
                to.Attributes[key] = from.Attributes[key];
        }

        public static WebControl CreateDiv() { return new WebControl(HtmlTextWriterTag.Div); }

        public static WebControl CreateDiv(string cssClass)
        {
            WebControl div = CreateDiv();
            div.CssClass = cssClass;
            return div;
        }

        public static Label CreateLabel() { return new Label(); }

        public static InternalTable CreateTable(bool fullWidth)
        {
            InternalTable table = new InternalTable { CellPadding = 0, CellSpacing = 0 };
            if (fullWidth)
                table.Width = Unit.Percentage(100);
            return table;
        }

        public static TableCell CreateTableCell() { return new TableCell(); }
        public static TableRow CreateTableRow() { return new TableRow(); }

        public static string GetRenderResult(Control control)
        {
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            using (HtmlTextWriter writer = new HtmlTextWriter(text))
            {
                control.RenderControl(writer);
                return text.ToString();
            }
        }

        /// <summary>Hands the posted values to every control under this one that reads post data.</summary>
        public static void LoadPostDataRecursive(Control control, NameValueCollection postCollection, bool raiseChanged)
        {
            IPostBackDataHandler handler = control as IPostBackDataHandler;
            if (handler != null && postCollection[control.UniqueID] != null && handler.LoadPostData(control.UniqueID, postCollection) && raiseChanged)
                handler.RaisePostDataChangedEvent();
            foreach (Control child in control.Controls)
                LoadPostDataRecursive(child, postCollection, raiseChanged);
        }

        public static void SetVisibility(WebControl control, bool visible, bool useDisplayStyle)
        {
            if (useDisplayStyle)
            {
                if (visible)
                    control.Style.Remove("display");
                else
                    control.Style["display"] = "none";
            }
            else
                control.Visible = visible;
        }
    }

    public static class ResourceManager
    {
        /// <summary>Links a stylesheet of the control's; the stand-in has no embedded resources, so nothing is linked.</summary>
        public static void RegisterCssResource(Page page, Type type, string resourceName) { }
    }

    public static class ViewStateUtils
    {
        public static IStateManager[] GetMergedStateManagedObjects(IStateManager[] baseObjects, params IStateManager[] objects)
        {
            return (baseObjects ?? new IStateManager[0]).Concat(objects ?? new IStateManager[0]).ToArray();
        }
    }
}

namespace DevExpress.Web.Internal.Dialogs
{
    public interface IDialogFormElementRequiresLoad
    {
        void ForceInit();
        void ForceLoad();
    }

    /// <summary>Makes the dialogs' controls through registered types, factories and initialisers.</summary>
    public abstract class DialogControlProvider
    {
        private readonly Dictionary<string, Func<object, object>> m_factories = new Dictionary<string, Func<object, object>>();
        private bool m_registered;

        private static string Key(Type type, string name) { return type.FullName + "|" + (name ?? ""); }

        protected abstract void RegisterKnownTypes();

        protected void RegisterControl<TBase, TImpl>() where TImpl : TBase, new() { RegisterControl<TBase, TImpl>(null, null); }
        protected void RegisterControl<TBase, TImpl>(string name) where TImpl : TBase, new() { RegisterControl<TBase, TImpl>(name, null); }
        protected void RegisterControl<TBase, TImpl>(Action<TImpl> init) where TImpl : TBase, new() { RegisterControl<TBase, TImpl>(null, init); }

        private void RegisterControl<TBase, TImpl>(string name, Action<TImpl> init) where TImpl : TBase, new()
        {
            m_factories[Key(typeof(TBase), name)] = arg =>
            {
                TImpl control = new TImpl();
                if (init != null)
                    init(control);
                return control;
            };
        }

        protected void RegisterControl<TResult, TArg>(Func<TArg, TResult> factory)
        {
            m_factories[Key(typeof(TResult), null)] = arg => factory((TArg)arg);
        }

        private void EnsureRegistered()
        {
            if (!m_registered)
            {
                m_registered = true;
                RegisterKnownTypes();
            }
        }

        public T CreateControl<T>() { return CreateControl<T>(null, null); }
        public T CreateControl<T>(string name) { return CreateControl<T>(name, null); }

        public T CreateControl<T>(string name, object argument)
        {
            EnsureRegistered();
            Func<object, object> factory;
            if (!m_factories.TryGetValue(Key(typeof(T), name), out factory))
                throw new ArgumentException("No control is registered for " + typeof(T).Name + (name == null ? "" : " (" + name + ")"));
            return (T)factory(argument);
        }
    }
}

namespace DevExpress.Web.Internal.LayoutBuilder
{
    /// <summary>The given controls laid out one per table row.</summary>
    public class DialogTableView : WebControl
    {
        public DialogTableView(IEnumerable<Control> controls) : base(HtmlTextWriterTag.Table)
        {
            foreach (Control control in controls)
            {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.Controls.Add(control);
                row.Cells.Add(cell);
                Controls.Add(row);
            }
        }
    }
}
