/*
 * Defines the column types for the Gantt control: a shared base that adds a clamped minimum width
 * and a caption fallback, and a command column holding Edit, New and Delete button settings.
 * Assign copies settings between columns of the same kind, and the design-time overrides pass
 * straight through to the column's own caption, visibility and index.
 */
namespace DevExpress.Web.ASPxGantt {
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using DevExpress.Web.ASPxTreeList;
	using DevExpress.Web.Internal;

	public abstract class GanttColumnBase : WebColumnBase {
		public GanttColumnBase()
			: base() {
		}
		protected internal ASPxGantt Gantt { get { return OwnerControl as ASPxGantt; } }
		[
		DefaultValue(0),
		Category("Appearance"),
		Description("Specifies the column's minimum width."),
		NotifyParentProperty(true), AutoFormatDisable
		]
		public int MinWidth {
			get { return GetIntProperty("MinWidth", 0); }
			// Negative widths are clamped to zero, so -5 is stored as 0; the stored default is
			// also 0.
			set { SetIntProperty("MinWidth", 0, Math.Max(0, value)); }
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			var col = source as GanttColumnBase;
			// A source that is not a Gantt column keeps only what the base Assign copied.
			if (col == null) return;
			MinWidth = col.MinWidth;
		}
		/// <summary>
		/// The empty default makes ToString and the designer caption fall back to the base text.
		/// </summary>
		protected internal virtual string GetCaption() {
			return string.Empty;
		}
		public override string ToString() {
			string caption = GetCaption();
			return string.IsNullOrEmpty(caption) ? base.ToString() : caption;
		}
		protected override string GetDesignTimeCaption() {
			return ToString();
		}
		protected override int GetDesignTimeVisibleIndex() {
			return VisibleIndex;
		}
		protected override void SetDesignTimeVisibleIndex(int index) {
			VisibleIndex = index;
		}
		protected override bool GetDesignTimeVisible() {
			return Visible;
		}
		protected override void SetDesignTimeVisible(bool visible) {
			Visible = visible;
		}
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return new string[0];
		}
	}
	public class GanttCommandColumn : GanttColumnBase {
		public GanttCommandColumn() {
			// This command column is a throwaway owner, shared by all three buttons, so they can
			// be built outside a tree list.
			TreeListCommandColumn temp = new TreeListCommandColumn();
			EditButton = new TreeListCommandColumnButton(temp, TreeListCommandColumnButtonType.Edit);
			NewButton = new TreeListCommandColumnButton(temp, TreeListCommandColumnButtonType.New);
			DeleteButton = new TreeListCommandColumnButton(temp, TreeListCommandColumnButtonType.Delete);
		}
		[
		Category("Buttons"),
		Description("Gets the Edit button's settings."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		NotifyParentProperty(true), AutoFormatDisable,
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton EditButton { get; private set; }
		[
		Category("Buttons"),
		Description("Gets the New button's settings."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		NotifyParentProperty(true), AutoFormatDisable,
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton NewButton { get; private set; }
		[
		Category("Buttons"),
		Description("Gets the Delete button's settings."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		NotifyParentProperty(true), AutoFormatDisable,
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton DeleteButton { get; private set; }
		[
		Category("Buttons"),
		DefaultValue(false),
		Description("Specifies whether the New button is visible in the column header."),
		NotifyParentProperty(true), AutoFormatDisable
		]
		public bool ShowNewButtonInHeader {
			get { return GetBoolProperty("ShowNewButtonInHeader", false); }
			set {
				// The early return skips OnColumnChanged when the value is not actually changing.
				if(value == ShowNewButtonInHeader) return;
				SetBoolProperty("ShowNewButtonInHeader", false, value);
				OnColumnChanged();
			}
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			var src = source as GanttCommandColumn;
			if (src == null) return;
			EditButton.Assign(src.EditButton);
			NewButton.Assign(src.NewButton);
			DeleteButton.Assign(src.DeleteButton);
			ShowNewButtonInHeader = src.ShowNewButtonInHeader;
		}
		/// <summary>
		/// The three buttons are merged into state tracking so their settings survive postbacks
		/// with the column's own state.
		/// </summary>
		protected override IStateManager[] GetStateManagedObjects() {
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
				new IStateManager[] { EditButton, NewButton, DeleteButton });
		}
		protected internal override string GetCaption() {
			if(!string.IsNullOrEmpty(Caption))
				return Caption;
			// Without an explicit caption the column shows "#", so ToString never falls back to
			// the base text for this type.
			return "#";
		}
	}
}
