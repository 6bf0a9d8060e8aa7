/*
 * Defines Gantt columns bound to a data field, keeping their settings in the base item's property
 * store and calling OnColumnChanged when they are set. Each column lazily creates one
 * editor-settings object through the virtual CreateEditProperties. Subclasses choose the concrete
 * type, expose it as a typed property and hide that property name from the design-time list.
 * DisplayFormat lives inside that object rather than in the property store, so Assign carries it
 * over by assigning the whole editor settings.
 */
using System;
using DevExpress.Data;
using DevExpress.Utils;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.Design;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt {
	public class GanttDataColumn : GanttColumnBase {
		/// <summary>
		/// Stays null until PropertiesEdit is first read, and is then created once.
		/// </summary>
		EditPropertiesBase propertiesEdit;
		public GanttDataColumn() {


		}
		public GanttDataColumn(string fieldName)
			: this() {
			this.FieldName = fieldName;
		}
		[DefaultValue("")]
		[Category("Data")]
		[Description("Specifies the name of a field that provides data for a column.")]
		[NotifyParentProperty(true)]
		[TypeConverter(typeof(DataSourceViewSchemaConverter))]
		[Localizable(false), AutoFormatDisable]
		public virtual String FieldName {
			get { return GetStringProperty("FieldName", String.Empty); }
			set {
				// Unlike the other setters, this one calls OnColumnChanged even when the new value
				// equals the old one.
				SetStringProperty("FieldName", String.Empty, value);
				OnColumnChanged();
			}
		}
		[DefaultValue(-1)]
		[Category("Data")]
		[Description("Specifies the column's indexed position among sorted columns.")]
		[NotifyParentProperty(true), AutoFormatDisable]
		public virtual int SortIndex {
			get { return GetIntProperty("SortIndex", -1); }
			set {
				// The current value is read first, so setting the same value again neither writes
				// nor raises OnColumnChanged; SortOrder and AllowSort follow the same check.
				if(value != SortIndex) {
					SetIntProperty("SortIndex", -1, value);
					OnColumnChanged();
				}
			}
		}
		[DefaultValue(ColumnSortOrder.None)]
		[Category("Data")]
		[Description("")]
		[NotifyParentProperty(true), AutoFormatDisable]
		public virtual ColumnSortOrder SortOrder {
			get { return GetEnumProperty<ColumnSortOrder>("SortOrder", ColumnSortOrder.None); }
			set {
				if(value != SortOrder) {
					SetEnumProperty("SortOrder", ColumnSortOrder.None, value);
					OnColumnChanged();
				}
			}
		}
		[DefaultValue(DefaultBoolean.Default)]
		[Category("Data")]
		[Description("Specifies whether users can sort columns.")]
		[NotifyParentProperty(true), AutoFormatDisable]
		public virtual DefaultBoolean AllowSort {
			get { return GetEnumProperty<DefaultBoolean>("AllowSort", DefaultBoolean.Default); }
			set {
				if(value != AllowSort) {
					SetEnumProperty("AllowSort", DefaultBoolean.Default, value);
					OnColumnChanged();
				}
			}
		}
		[DefaultValue("")]
		[Description("")]
		[NotifyParentProperty(true), Localizable(false), AutoFormatDisable]
		public virtual string DisplayFormat {
			// Reading or writing DisplayFormat creates the editor settings if they don't exist
			// yet.
			get { return PropertiesEdit.DisplayFormatString; }
			set {
				if(value != DisplayFormat) {
					PropertiesEdit.DisplayFormatString = value;
					OnColumnChanged();
				}
			}
		}
		protected internal EditPropertiesBase PropertiesEdit {
			get {
				// The virtual CreateEditProperties decides the concrete type; the base returns
				// TextBoxProperties, which GanttTextColumn relies on because it does not override
				// it.
				if(propertiesEdit == null)
					propertiesEdit = CreateEditProperties();
				return propertiesEdit;
			}
		}
		protected virtual EditPropertiesBase CreateEditProperties() {
			return new TextBoxProperties(this);
		}
		public override void Assign(CollectionItem source) {
			// base.Assign copies the shared column settings first; the data settings are copied
			// only when the source is also a GanttDataColumn. Because each value goes through its
			// setter, copying always raises OnColumnChanged for FieldName, and for the other
			// values only when they differ.
			base.Assign(source);
			GanttDataColumn column = source as GanttDataColumn;
			if(column != null) {
				FieldName = column.FieldName;
				SortIndex = column.SortIndex;
				SortOrder = column.SortOrder;
				AllowSort = column.AllowSort;
				// DisplayFormat is not copied on its own; it travels inside the editor settings.
				PropertiesEdit.Assign(column.PropertiesEdit);
			}
		}
		protected internal override string GetCaption() {
			// Falls back in order: explicit Caption, then FieldName passed through
			// CommonUtils.SplitPascalCaseString, then Name, then an empty string. Null and empty
			// both count as unset at each step.
			if(!string.IsNullOrEmpty(Caption))
				return Caption;
			else if(!string.IsNullOrEmpty(FieldName))
				return DevExpress.Web.Internal.CommonUtils.SplitPascalCaseString(FieldName);
			else if(!string.IsNullOrEmpty(Name))
				return Name;
			else return string.Empty;
		}
		/// <summary>
		/// Hands the editor settings to the design-time item editor, creating them on first use.
		/// </summary>
		protected override PropertiesBase GetDesignTimeItemEditProperties() {
			return PropertiesEdit;
		}
	}
	public class GanttCheckColumn : GanttDataColumn {
		/// <summary>
		/// Adds PropertiesCheckEdit to the base's hidden names; each column type below does the
		/// same with its own accessor name.
		/// </summary>
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] { "PropertiesCheckEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new CheckBoxProperties(this);
		}
		/// <summary>
		/// Uses 'as', so it returns null if a further subclass makes CreateEditProperties return
		/// something other than CheckBoxProperties.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior")]
		[Description("Gets the column editor's settings.")]
		public CheckBoxProperties PropertiesCheckEdit { get { return PropertiesEdit as CheckBoxProperties; } }
	}
	public class GanttColorEditColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] { "PropertiesColorEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new ColorEditProperties();
		}
		/// <summary>
		/// This getter uses a direct cast, so it throws InvalidCastException rather than returning
		/// null when the editor settings are not ColorEditProperties.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior")]
		[Description("Gets the column editor's settings.")]
		public ColorEditProperties PropertiesColorEdit { get { return (ColorEditProperties)PropertiesEdit; } }
	}
	public class GanttDateTimeColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] { "PropertiesDateEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new DateEditProperties(this);
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior")]
		[Description("")]
		public DateEditProperties PropertiesDateEdit { get { return PropertiesEdit as DateEditProperties; } }
	}
	public class GanttProgressBarColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] { "PropertiesProgressBar" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new ProgressBarProperties();
		}
		/// <summary>
		/// The direct cast requires the editor settings to be ProgressBarProperties or a derived
		/// type, or the getter throws.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior")]
		[Description("")]
		public ProgressBarProperties PropertiesProgressBar { get { return (ProgressBarProperties)PropertiesEdit; } }
	}
	/// <summary>
	/// Its editor settings are SpinEditProperties created with this column passed in, and
	/// PropertiesSpinEdit reads them back with 'as'.
	/// </summary>
	public class GanttSpinEditColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new string[] { "PropertiesSpinEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new SpinEditProperties(this);
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), Category("Behavior")]
		[Description("Gets the column editor's settings.")]
		public SpinEditProperties PropertiesSpinEdit {
			get { return PropertiesEdit as SpinEditProperties; }
		}
	}
	/// <summary>
	/// Overrides no CreateEditProperties, so PropertiesTextEdit reads back the base
	/// TextBoxProperties.
	/// </summary>
	public class GanttTextColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new string[] { "PropertiesTextEdit" });
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), Category("Behavior")]
		[Description("Gets the column editor's settings.")]
		public TextBoxProperties PropertiesTextEdit {
			get { return PropertiesEdit as TextBoxProperties; }
		}
	}
	public class GanttTimeEditColumn : GanttDataColumn {
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] { "PropertiesTimeEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			return new TimeEditProperties();
		}
		/// <summary>
		/// The direct cast requires the editor settings to be TimeEditProperties or a derived type,
		/// or the getter throws.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior")]
		[Description("Gets the column editor's settings.")]
		public TimeEditProperties PropertiesTimeEdit { get { return (TimeEditProperties)PropertiesEdit; } }
	}
}
