// Stand-in for the parts of the DevExpress web framework that 002 and 005 use (DevExpress.Data and
// DevExpress.Utils namespaces): written from the callers, only the members they use. The licence
// provider grants no licence.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }

    public class DataColumnInfo
    {
        private readonly PropertyDescriptor m_descriptor;

        public DataColumnInfo(PropertyDescriptor descriptor, bool unused)
        {
            m_descriptor = descriptor;
        }

        /// <summary>The value converted to the column's type; null or a failed conversion give null.</summary>
        public object ConvertValue(object value)
        {
            if (value == null || m_descriptor == null)
                return value;
            Type type = Nullable.GetUnderlyingType(m_descriptor.PropertyType) ?? m_descriptor.PropertyType;
            if (type.IsInstanceOfType(value))
                return value;
            try
            {
                return m_descriptor.Converter != null && m_descriptor.Converter.CanConvertFrom(value.GetType())
                    ? m_descriptor.Converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value)
                    : Convert.ChangeType(value, type);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
    }
}

namespace DevExpress.Data.Helpers { internal static class NamespaceMarker { } }
namespace DevExpress.Data.Internal { internal static class NamespaceMarker { } }
namespace DevExpress.Utils.Serializing { internal static class NamespaceMarker { } }

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public delegate TResult Function<T, TResult>(T arg);
}

namespace DevExpress.Utils.About
{
    public enum ProductKind { Gantt }

    /// <summary>A licence provider that grants no licence.</summary>
    public abstract class DXLicenseProvider : LicenseProvider
    {
        protected virtual ProductKind Kind { get { return ProductKind.Gantt; } }

        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }
    }
}

namespace DevExpress.Utils.Design
{
    public class UniversalCollectionTypeConverter : TypeConverter
    {
    }

    public class DXDescriptionAttribute : DescriptionAttribute
    {
        public DXDescriptionAttribute(string key) : base(key) { }
    }

    public class ToolboxTabNameAttribute : Attribute
    {
        public ToolboxTabNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace DevExpress.Utils.Localization
{
    public abstract class ActiveLocalizerProvider<T> where T : struct
    {
        public abstract XtraLocalizer<T> GetActiveLocalizer();
    }

    /// <summary>A string table per id, filled by PopulateStringTable; the active localizer comes from the provider.</summary>
    public abstract class XtraLocalizer<T> where T : struct
    {
        private static ActiveLocalizerProvider<T> m_provider;
        private static XtraLocalizer<T> m_active;
        private Dictionary<T, string> m_strings;

        public static XtraLocalizer<T> Active
        {
            get { return m_active ?? (m_active = m_provider == null ? null : m_provider.GetActiveLocalizer()); }
            set { m_active = value; }
        }

        protected static void SetActiveLocalizerProvider(ActiveLocalizerProvider<T> provider)
        {
            m_provider = provider;
            m_active = null;
        }

        protected void AddString(T id, string text)
        {
            m_strings[id] = text;
        }

        public abstract XtraLocalizer<T> CreateResXLocalizer();

        protected abstract void PopulateStringTable();

        public virtual string GetLocalizedString(T id)
        {
            if (m_strings == null)
            {
                m_strings = new Dictionary<T, string>();
                PopulateStringTable();
            }
            string text;
            return m_strings.TryGetValue(id, out text) ? text : id.ToString();
        }
    }
}

namespace DevExpress.Web.Localization
{
    using DevExpress.Utils.Localization;

    public class ASPxActiveLocalizerProvider<T> : ActiveLocalizerProvider<T> where T : struct
    {
        private readonly Func<XtraLocalizer<T>> m_factory;

        public ASPxActiveLocalizerProvider(Func<XtraLocalizer<T>> factory)
        {
            m_factory = factory;
        }

        public override XtraLocalizer<T> GetActiveLocalizer()
        {
            return m_factory();
        }
    }

    /// <summary>A localizer over a resx; without the resx, the fallback's strings are used.</summary>
    public abstract class ASPxResLocalizerBase<T> : XtraLocalizer<T> where T : struct
    {
        private readonly XtraLocalizer<T> m_fallback;

        protected ASPxResLocalizerBase(XtraLocalizer<T> fallback)
        {
            m_fallback = fallback;
        }

        protected abstract string GlobalResourceAssemblyName { get; }
        protected abstract string ResxName { get; }

        public override XtraLocalizer<T> CreateResXLocalizer()
        {
            return this;
        }

        protected override void PopulateStringTable()
        {
        }

        /// <summary>
        /// Every id goes to the fallback in this stub, and ResxName and GlobalResourceAssemblyName
        /// are never read; the DevExpress localizer looks the string up in the named resx first.
        /// </summary>
        public override string GetLocalizedString(T id)
        {
            return m_fallback.GetLocalizedString(id);
        }
    }
}
