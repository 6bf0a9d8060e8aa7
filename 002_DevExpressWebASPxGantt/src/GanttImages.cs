/*
 * Supplies images for the Gantt control. Names registered in the base class's InfoIndex are
 * resolved by the base. Every other name goes to an icon image set that is created on first use,
 * and that same set registers its sprite CSS file on a page.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using DevExpress.Web.ASPxGantt.Internal;

namespace DevExpress.Web.ASPxGantt {
	public class GanttImages : ImagesBase {
		private GanttIconImages iconImages;
		protected internal GanttIconImages IconImages {
			get {
				if(iconImages == null) {
					iconImages = CreateIconImages();
				}
				return iconImages;
			}
		}
		public GanttImages(DevExpress.Web.Internal.ISkinOwner owner)
				: base(owner) {
		}
		protected virtual GanttIconImages CreateIconImages() {
			return new GanttIconImages(Owner);
		}
		protected internal void RegisterIconSpriteCssFile(Page page) {
			IconImages.RegisterDefaultSpriteCssFile(page);
		}
		/// <summary>
		/// A name found in InfoIndex is served by the base even if the icon set also knows it.
		/// </summary>
		public override ImageProperties GetImageProperties(Page page, string imageName, bool encode) {
			if(InfoIndex.ContainsKey(imageName))
				return base.GetImageProperties(page, imageName, encode);
			return IconImages.GetImageProperties(page, imageName, encode);
		}
	}
}
