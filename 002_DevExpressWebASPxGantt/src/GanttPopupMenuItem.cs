/*
 * Describes one popup-menu entry of the gantt, with nested child entries. Text, command name,
 * image name, group start and checked group go through the base property storage with empty or
 * false defaults. Children live in a plain list field instead. Assign copies the settings and
 * rebuilds the children as fresh copies, and Serialize turns the whole tree into nested
 * hashtables.
 */
namespace DevExpress.Web.ASPxGantt {
	using System.Web.UI;
	using System.Collections;
	using DevExpress.Utils.Serializing;
	using System.Collections.Generic;
	using DevExpress.Data;
   
    public class GanttPopupMenuItem : CollectionItem {
		/// <summary>
		/// Children sit outside the base property storage, so Assign and Serialize must handle them
		/// by hand.
		/// </summary>
		List<GanttPopupMenuItem> items = new List<GanttPopupMenuItem>();
		public GanttPopupMenuItem(){
		}
		/// <summary>
		/// CommandName is left empty.
		/// </summary>
		public GanttPopupMenuItem(string text)
			: this(text, string.Empty) {
		}
		public GanttPopupMenuItem(string text, string commandName)
			: this() {
			this.Text = text;
			this.CommandName = commandName;
		}
		public string Text {
			get { return GetStringProperty("Text", ""); }
			set { SetStringProperty("Text", "", value); }
		}		
		public string CommandName {
			get { return GetStringProperty("CommandName", ""); }
			set { SetStringProperty("CommandName", "", value); }
		}
		public string ImageName {
			get { return GetStringProperty("ImageName", ""); }
			set { SetStringProperty("ImageName", "", value); }
		}
		public bool BeginGroup {
			get { return GetBoolProperty("BeginGroup", false); }
			set { SetBoolProperty("BeginGroup", false, value); }
		}
		public string CheckedGroupName {
			get { return GetStringProperty("CheckedGroupName", ""); }
			set { SetStringProperty("CheckedGroupName", "", value); }
		}
		public List<GanttPopupMenuItem> Items {
			get { return items; }
		}
		/// <summary>
		/// Settings are copied only when source is a GanttPopupMenuItem; for any other item, only
		/// the base assignment runs.
		/// </summary>
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			GanttPopupMenuItem item = source as GanttPopupMenuItem;
			if(item != null) {
				this.Text = item.Text;
				this.CommandName = item.CommandName;
				this.ImageName = item.ImageName;
				this.BeginGroup = item.BeginGroup;
				this.CheckedGroupName = item.CheckedGroupName;
				// Clearing first stops a repeated Assign from adding to old children. Each child
				// is copied through its own Assign, so the whole subtree is copied and the two
				// menus share no child objects.
				Items.Clear();
				Items.Capacity = item.Items.Capacity;
				foreach(GanttPopupMenuItem child in item.Items) {
					GanttPopupMenuItem copy = new GanttPopupMenuItem();
					copy.Assign(child);
					Items.Add(copy);
				}
			}
		}
		public override string ToString() {
            return Text;
		}
		/// <summary>
		/// Name and text are always written, and other keys only when set. The items field is never
		/// reassigned, so a leaf gets an empty items list. For example, a plain item gives just
		/// name, text and an empty items list.
		/// </summary>
		protected internal Hashtable Serialize() {
			Hashtable hash = new Hashtable();
			hash["name"] = this.CommandName;
			hash["text"] = this.Text;
			if(this.BeginGroup)
				hash["beginGroup"] = true;
			if(!string.IsNullOrEmpty(this.ImageName))
				hash["imageName"] = this.ImageName;
			if(!string.IsNullOrEmpty(this.CheckedGroupName))
				hash["groupName"] = this.CheckedGroupName;
			if(this.Items != null) {
				List<Hashtable> itemSettings = new List<Hashtable>();
				foreach(GanttPopupMenuItem item in this.Items)
					itemSettings.Add(item.Serialize());
				hash["items"] = itemSettings;
			}
			return hash;
		}
	}
}
