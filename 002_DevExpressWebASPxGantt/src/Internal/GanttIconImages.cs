/*
 * Supplies the Gantt control's icon images from embedded resources. GanttIconImages overrides
 * ImagesBase hooks that return the resource type, the folder paths and the sprite paths, and it
 * registers thirteen icons as SVG sprite elements of size 16. The design-time sprite image path
 * and CSS path are built by appending file names to the image and CSS folder paths, so changing a
 * folder moves both. ASPxGanttLicenseProvider only reports the Gantt product kind to its base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxGantt.Internal {
	using DevExpress.Web.ASPxGantt;
	using DevExpress.Web.Internal;
	public class GanttIconImages : ImagesBase {
		public const string SVGSpriteImageName = "SVGSprite";

		protected const int DefaultIconSize = 16;

		/// <summary>
		/// Each icon name is passed to ImageInfo twice, as the first and the fourth argument, in
		/// PopulateImageInfoList.
		/// </summary>
		public const string Add = "Add";
		public const string AddSubTask = "AddSubTask";
		public const string AddTask = "AddTask";
		public const string Collapse = "Collapse";
		public const string Delete = "Delete";
		public const string DeleteDependency = "DeleteDependency";
		public const string Expand = "Expand";
		public const string FullScreen = "FullScreen";
		public const string Redo = "Redo";
		public const string TaskDetails = "TaskDetails";
		public const string Undo = "Undo";
		public const string ZoomIn = "ZoomIn";
		public const string ZoomOut = "ZoomOut";

		public GanttIconImages(ISkinOwner owner) : base(owner) { }
		protected internal override Type GetResourceType() {
			return typeof(ASPxGantt);
		}

		protected override string GetImageResourcesFolderPath() {
			return "DevExpress.Web.ASPxGantt.Images.";
		}

		protected internal override string GetSpriteResourcePath() {
			return "DevExpress.Web.ASPxGantt.Css.SVGSprite.css";
		}
		protected internal override string GetAdditionalSpriteResourcePath() {
			return string.Empty;
		}


		protected override string GetDesignTimeResourceSpriteImagePath() {
			// Gives DevExpress.Web.ASPxGantt.Images.dt_SVGSprite.png.
			return GetImageResourcesFolderPath() + "dt_SVGSprite.png";
		}
		protected override string GetCssResourcesFolderPath() {
			return "DevExpress.Web.ASPxGantt.Css.";
		}



		protected override string GetDesignTimeSpriteCssResourceFullPath() {
			// Gives DevExpress.Web.ASPxGantt.Css.dt_SVGSprite.css.
			return GetCssResourcesFolderPath() + "dt_SVGSprite.css";
		}
		protected override void PopulateImageInfoList(List<ImageInfo> list) {
			// The base entries go into the list first, and the Gantt icons are appended after
			// them.
			base.PopulateImageInfoList(list);

			// Every Gantt icon shares these flags, which mark it as a sprite element with an
			// IE-specific CSS class.
			ImageFlags flags = ImageFlags.IsSprite | ImageFlags.IsSpriteElement | ImageFlags.UseIESpecificCssClass;

			// Each entry also gets the control name Gantt and the shared default size of 16.
			list.Add(new ImageInfo(Redo, flags, DefaultIconSize, Redo) { ControlName = "Gantt" });
			list.Add(new ImageInfo(Undo, flags, DefaultIconSize, Undo) { ControlName = "Gantt" });
			list.Add(new ImageInfo(ZoomIn, flags, DefaultIconSize, ZoomIn) { ControlName = "Gantt" });
			list.Add(new ImageInfo(ZoomOut, flags, DefaultIconSize, ZoomOut) { ControlName = "Gantt" });
			list.Add(new ImageInfo(Add, flags, DefaultIconSize, Add) { ControlName = "Gantt" });
			list.Add(new ImageInfo(Collapse, flags, DefaultIconSize, Collapse) { ControlName = "Gantt" });
			list.Add(new ImageInfo(Delete, flags, DefaultIconSize, Delete) { ControlName = "Gantt" });
			list.Add(new ImageInfo(Expand, flags, DefaultIconSize, Expand) { ControlName = "Gantt" });
			list.Add(new ImageInfo(FullScreen, flags, DefaultIconSize, FullScreen) { ControlName = "Gantt" });
			list.Add(new ImageInfo(AddSubTask, flags, DefaultIconSize, AddSubTask) { ControlName = "Gantt" });
			list.Add(new ImageInfo(AddTask, flags, DefaultIconSize, AddTask) { ControlName = "Gantt" });
			list.Add(new ImageInfo(TaskDetails, flags, DefaultIconSize, TaskDetails) { ControlName = "Gantt" });
			list.Add(new ImageInfo(DeleteDependency, flags, DefaultIconSize, DeleteDependency) { ControlName = "Gantt" });
		}
		protected override string GetCssPostFix() {
			return string.Empty;
		}
		protected override bool KeepDefaultSizes {
			get { return true; }
		}
	}
	/// <summary>
	/// Reports the Gantt product kind to the DXLicenseProvider base class.
	/// </summary>
	public class ASPxGanttLicenseProvider : Utils.About.DXLicenseProvider
	{
		protected override Utils.About.ProductKind Kind => Utils.About.ProductKind.Gantt;
	}
}
