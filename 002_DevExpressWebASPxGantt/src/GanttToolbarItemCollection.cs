/*
 * Builds the Gantt toolbar and its strip-line settings. The toolbar collection can fill itself
 * with a fixed set of default items, or add custom items that carry a command name. Each default
 * item takes its name from a client command value and its tooltip, group and image from
 * overridable members. Images are resolved through a helper bound to a menu and its page.
 * Strip-line settings and their collection copy themselves through Assign and emit hashtables and
 * arrays for the client through GetClientInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using DevExpress.Web.ASPxGantt.Internal;

namespace DevExpress.Web.ASPxGantt {
	using System;

	[Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", "System.Drawing.Design.UITypeEditor,System.Drawing")]
	public class GanttToolbarItemCollection : MenuItemCollection {
		public GanttToolbarItemCollection() { }
		protected internal GanttToolbarItemCollection(GanttToolbarItemBase menuItem) : base(menuItem) {}
		public void CreateDefaultItems() {
			AddRange(GetDefaultItemCollection());
		}
		/// <summary>
		/// The item is added before the callback runs, so the callback configures an item that is
		/// already in the collection.
		/// </summary>
		public void AddCustomItem(Action<GanttCustomToolbarItem> method) {
			var item = new GanttCustomToolbarItem();
			Add(item);
			method(item);
		}
		public new GanttToolbarItemBase this[int index] {
			get { return (GanttToolbarItemBase)GetItem(index); }
		}
		/// <summary>
		/// The array order is the toolbar order: undo and redo first, full screen last.
		/// </summary>
		IEnumerable<MenuItem> GetDefaultItemCollection() {
			return new MenuItem[] { 
				new GanttUndoToolbarItem(),
				new GanttRedoToolbarItem(),
				new GanttCollapseAllToolbarItem(),
				new GanttExpandAllToolbarItem(),
				new GanttAddTaskToolbarItem(),
				new GanttRemoveTaskToolbarItem(),
				new GanttZoomInToolbarItem(),
				new GanttZoomOutToolbarItem(),
				new GanttFullScreenToolbarItem()
			};
		}
		/// <summary>
		/// Only the item base type is registered as known for this collection.
		/// </summary>
		protected override Type[] GetKnownTypes() {
			return new[] { typeof(GanttToolbarItemBase) };
		}
	}
	public abstract class GanttToolbarItemBase : MenuItem {
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public new string Name {
			get { return base.Name; }
			set { base.Name = value; }
		}
	}
	public class GanttCustomToolbarItem : GanttToolbarItemBase {
		[
		NotifyParentProperty(true),
		Description("")
		]
		public string CommandName {
			get { return Name; }
			set { Name = value; }
		}
		/// <summary>
		/// CommandName reads Name, so this assignment keeps whatever Name already holds.
		/// </summary>
		public GanttCustomToolbarItem() {
			Name = CommandName;
		}
		public GanttCustomToolbarItem(string text, string commandName) {
			Name = commandName;
			Text = text;
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			var src = source as GanttCustomToolbarItem;
			if (src != null) {
				CommandName = src.CommandName;
			}
		}
	}
	public abstract class GanttDefaultToolbarItem : GanttToolbarItemBase {
		/// <summary>
		/// Subclasses must return a constant here, because the base constructor reads it before any
		/// subclass constructor body runs.
		/// </summary>
		protected abstract GanttClientCommand Command { get; }
		protected virtual string DefaultCaption { get { return string.Empty; } }
		protected virtual string DefaultToolTip { get { return string.Empty; } }
		protected virtual string ImageName { get { return string.Empty; } }
		protected virtual string DefaultGroupName { get { return string.Empty; } }
		protected virtual bool ShowText { get { return false; } }
		protected virtual bool DefaultBeginGroup { get { return false; } }
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public new MenuItemCollection Items { get { return base.Items; } }
		public GanttDefaultToolbarItem() {
			// The name is the command's integer value as text, which ties the item to its client
			// command.
			Name = ((int)Command).ToString();
			// Replaces an empty text or the text "Item" with DefaultCaption only when ShowText is
			// true, and otherwise with an empty string; any other text is kept. None of the items
			// in this file override ShowText, so each gets empty text and shows only its tooltip
			// and image.
			Text = (string.IsNullOrEmpty(Text) || Text == "Item") ? ShowText ? DefaultCaption : string.Empty : Text;
			ToolTip = string.IsNullOrEmpty(ToolTip) ? DefaultToolTip : ToolTip;
			GroupName = string.IsNullOrEmpty(GroupName) ? DefaultGroupName : GroupName;
			// The default is applied unconditionally; the overload below runs this constructor
			// first and then replaces it with its argument.
			BeginGroup = DefaultBeginGroup;
		}
		public GanttDefaultToolbarItem(bool beginGroup) : this() {
			BeginGroup = beginGroup;
		}
		/// <summary>
		/// An item with an empty ImageName ends up with blank image properties, because the helper
		/// skips the lookup for empty names.
		/// </summary>
		protected internal void SetImage(GanttImagesHelper imagesHelper) {
			Image.CopyFrom(imagesHelper.GetImage(ImageName));
		}
	}
	public class GanttUndoToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.Undo; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.Undo); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.Undo); } }
		protected override string ImageName { get { return "Undo"; } }
		/// <summary>
		/// Undo starts a group; Redo does not, so the two are shown together. Collapse/expand,
		/// add/remove and zoom in/out are paired the same way, and full screen starts its own
		/// group.
		/// </summary>
		protected override bool DefaultBeginGroup { get { return true; } }
		public GanttUndoToolbarItem() : base() { }
	}
	public class GanttRedoToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.Redo; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.Redo); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.Redo); } }
		protected override string ImageName { get { return "Redo"; } }
		public GanttRedoToolbarItem() : base() { }
	}
	public class GanttCollapseAllToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.CollapseAll; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.CollapseAll); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.CollapseAll); } }
		protected override string ImageName { get { return "Collapse"; } }
		protected override bool DefaultBeginGroup { get { return true; } }
		public GanttCollapseAllToolbarItem() : base() { }
	}
	public class GanttExpandAllToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.ExpandAll; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ExpandAll); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ExpandAll); } }
		protected override string ImageName { get { return "Expand"; } }
		public GanttExpandAllToolbarItem() : base() { }
	}
	public class GanttAddTaskToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.CreateTask; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.AddNewTask); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.AddNewTask); } }
		protected override string ImageName { get { return "Add"; } }
		protected override bool DefaultBeginGroup { get { return true; } }
		public GanttAddTaskToolbarItem() : base() { }
	}
	public class GanttRemoveTaskToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.RemoveTask; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.DeleteSelectedTask); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.DeleteSelectedTask); } }
		protected override string ImageName { get { return "Delete"; } }
		public GanttRemoveTaskToolbarItem() : base() { }
	}
	public class GanttZoomInToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.ZoomIn; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ZoomIn); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ZoomIn); } }
		protected override string ImageName { get { return "ZoomIn"; } }
		protected override bool DefaultBeginGroup { get { return true; } }
		public GanttZoomInToolbarItem() : base() { }
	}
	public class GanttZoomOutToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.ZoomOut; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ZoomOut); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.ZoomOut); } }
		protected override string ImageName { get { return "ZoomOut"; } }
		public GanttZoomOutToolbarItem() : base() { }
	}
	public class GanttFullScreenToolbarItem : GanttDefaultToolbarItem {
		protected override GanttClientCommand Command { get { return GanttClientCommand.FullScreen; } }
		protected override string DefaultCaption { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.FullScreen); } }
		protected override string DefaultToolTip { get { return Localization.ASPxGanttLocalizer.GetString(Localization.ASPxGanttStringId.FullScreen); } }
		protected override string ImageName { get { return "FullScreen"; } }
		protected override bool DefaultBeginGroup { get { return true; } }
		public GanttFullScreenToolbarItem() : base() { }
	}

	public class GanttImagesHelper {
		ASPxMenuBase owner;
		GanttImages ganttImages;
		/// <summary>
		/// The image lookup needs the menu's page, so the helper must be built after the menu
		/// exists.
		/// </summary>
		public GanttImagesHelper(ASPxMenuBase menu) {
			owner = menu;
			ganttImages = new GanttImages(owner);
		}
		/// <summary>
		/// Returns a new properties object on each call, so callers can copy from it without
		/// changing shared state.
		/// </summary>
		public ItemImagePropertiesBase GetImage(string imageName) {
			var imageProperties = new ItemImageProperties();
			if (!string.IsNullOrEmpty(imageName)) {
				imageProperties.CopyFrom(ganttImages.GetImageProperties(owner.Page, imageName));
			}
			return imageProperties;
		}
	}

	public class GanttStripLineSettings : GanttSettingsBase {
		public GanttStripLineSettings(ASPxGantt gantt) : base(gantt) {
			// The collection is created once, here, and the property has no public setter, so
			// Assign copies into it instead of replacing it.
			StripLines = new StripLineCollection(Gantt);
		}
		[
		NotifyParentProperty(true),
		AutoFormatDisable,
		Description(""),
		DefaultValue((string)null),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		TypeConverter(typeof(DevExpress.Utils.Design.UniversalCollectionTypeConverter)),
		MergableProperty(false),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public StripLineCollection StripLines { get; private set; }
		[
		NotifyParentProperty(true),
		AutoFormatDisable,
		Description(""),
		DefaultValue(false)
		]
		public bool ShowCurrentTime {
			get { return GetBoolProperty("ShowCurrentTime", false); }
			set { SetBoolProperty("ShowCurrentTime", false, value); }
		}
		[
		NotifyParentProperty(true),
		AutoFormatDisable,
		Description(""),
		DefaultValue(60 * 1000)
		]
		public int CurrentTimeUpdateInterval {
			get { return GetIntProperty("CurrentTimeUpdateInterval", 60 * 1000); }
			// Values below 10 are raised to 10, so 5 is stored as 10; the default is 60000.
			set { SetIntProperty("CurrentTimeUpdateInterval", 60 * 1000, Math.Max(10, value)); }
		}
		[
		NotifyParentProperty(true),
		AutoFormatDisable,
		Description(""),
		DefaultValue("")
		]
		public string CurrentTimeTitle {
			get { return GetStringProperty("CurrentTimeTitle", ""); }
			set { SetStringProperty("CurrentTimeTitle", "", value); }
		}
		[
		NotifyParentProperty(true),
		AutoFormatDisable,
		Description(""),
		DefaultValue("")
		]
		public string CurrentTimeCssClass {
			get { return GetStringProperty("CurrentTimeCssClass", ""); }
			set { SetStringProperty("CurrentTimeCssClass", "", value); }
		}
		protected override IStateManager[] GetStateManagedObjects() {
			// The strip-line collection is added to the base state objects so its items are
			// tracked in view state along with these settings.
			List<IStateManager> stateManagedObjects = new List<IStateManager>(base.GetStateManagedObjects());
			stateManagedObjects.Add(StripLines);
			return stateManagedObjects.ToArray();
		}
		public override void Assign(GanttSettingsBase source) {
			base.Assign(source);
			var src = source as GanttStripLineSettings;
			if (src != null) {
				ShowCurrentTime = src.ShowCurrentTime;
				CurrentTimeUpdateInterval = src.CurrentTimeUpdateInterval;
				CurrentTimeTitle = src.CurrentTimeTitle;
				CurrentTimeCssClass = src.CurrentTimeCssClass;
				StripLines.Assign(src.StripLines);
			}
		}
		/// <summary>
		/// The key names here are what the client reads, so renaming one breaks the client side.
		/// </summary>
		protected internal virtual object GetClientInfo() {
			Hashtable info = new Hashtable();
			info["showCurrentTime"] = ShowCurrentTime;
			info["currentTimeUpdateInterval"] = CurrentTimeUpdateInterval;
			info["currentTimeTitle"] = CurrentTimeTitle;
			info["currentTimeCssClass"] = CurrentTimeCssClass;
			info["stripLines"] = StripLines.GetClientInfo();
			return info;
		}
	}
	public class StripLine : CollectionItem {
		/// <summary>
		/// Each default-constructed line starts at the moment it is created and has no end.
		/// </summary>
		public StripLine() : this(DateTime.Now, null, "", "") { }
		public StripLine(DateTime start) : this(start, null, "", "") { }
		public StripLine(DateTime start, string title) : this(start, null, title, "") { }
		public StripLine(DateTime start, string title, string cssClass) : this(start, null, title, cssClass) { }
		public StripLine(DateTime start, DateTime? end) : this(start, end, "", "") { }
		public StripLine(DateTime start, DateTime? end, string title) : this(start, end, title, "") { }
		public StripLine(DateTime start, DateTime? end, string title, string cssClass) {
			Start = start;
			End = end;
			Title = title;
			CssClass = cssClass;
		}
		[
		NotifyParentProperty(true),
		Description("")
		]
		public DateTime Start { get; set; }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public DateTime? End { get; set; }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public string Title { get; set; }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public string CssClass { get; set; }

		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public new Collection Collection { get { return base.Collection; } }

		protected internal virtual object GetClientInfo() {
			Hashtable info = new Hashtable();
			info["start"] = Start;
			// A null End is written as null rather than as a date.
			info["end"] = End;
			info["title"] = Title;
			info["cssClass"] = CssClass;
			return info;
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			var src = source as StripLine;
			if (src != null) {
				Start = src.Start;
				End = src.End;
				Title = src.Title;
				CssClass = src.CssClass;
			}
		}
	}

	public class StripLineCollection : Collection {
		public StripLineCollection(DevExpress.Web.Internal.IWebControlObject webControlObject) : base(webControlObject) { }
		protected System.Collections.IList List { get { return this; } }
		public StripLine this[int index] { get { return List[index] as StripLine; } }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public bool ShowCurrentDateTime { get; set; }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public int CurrentDateTimeUpdateInterval { get; set; }
		[
		NotifyParentProperty(true),
		Description("")
		]
		public string CurrentDateTimeTitle { get; set; }
		public void Add(StripLine stripLine) {
			List.Add(stripLine);
		}
		/// <summary>
		/// EndUpdate sits in finally so the update batch is closed even if an add throws; an empty
		/// argument list adds nothing.
		/// </summary>
		public void AddRange(params StripLine[] stripLines) {
			BeginUpdate();
			try {
				foreach (StripLine stripLine in stripLines)
					List.Add(stripLine);
			}
			finally {
				EndUpdate();
			}
		}
		public void Insert(int index, StripLine stripLine) {
			List.Insert(index, stripLine);
		}
		public void Remove(StripLine stripLine) {
			List.Remove(stripLine);
		}
		public int IndexOf(StripLine stripLine) {
			return List.IndexOf(stripLine);
		}

		protected override Type GetKnownType() {
			return typeof(StripLine);
		}
		protected internal virtual object GetClientInfo() {
			// Entries that are not StripLine are skipped, and the rest keep their collection order
			// in the result array.
			return List.OfType<StripLine>().Select(r => r.GetClientInfo()).ToArray();
		}
	}
}
