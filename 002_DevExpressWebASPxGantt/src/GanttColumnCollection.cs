/*
 * Holds the Gantt control's columns as an indexed list typed to GanttColumnBase, and exposes the
 * owner as an ASPxGantt, which is null when the owner is some other control.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using DevExpress.Data;

namespace DevExpress.Web.ASPxGantt {
	[Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", "System.Drawing.Design.UITypeEditor,System.Drawing")]
	public class GanttColumnCollection : WebColumnCollectionBase {
		public GanttColumnCollection(IWebControlObject owner)
			: base(owner) {
		}
		[Description("Provides indexed access to columns in the collection.")]
		public new GanttColumnBase this[int index] {
			// Uses 'as', so an element that is not a GanttColumnBase comes back as null instead of
			// throwing.
			get { return this.InnerList[index] as GanttColumnBase; }
		}
		protected internal ASPxGantt Gantt {
			get { return this.Owner as ASPxGantt; }
		}
		/// <summary>
		/// Returns the collection itself viewed as IList, so Add, Remove, IndexOf and Insert all go
		/// through the base collection's IList implementation.
		/// </summary>
		protected System.Collections.IList InnerList {
			get { return this; }
		}
		public void Add(GanttColumnBase column) {
			// Only Add rejects null; Remove, IndexOf and Insert pass the argument straight
			// through.
			if(column == null) throw new ArgumentNullException("column");
			this.InnerList.Add(column);
		}
		public void Remove(GanttColumnBase column) {
			this.InnerList.Remove(column);
		}
		public int IndexOf(GanttColumnBase column) {
			return this.InnerList.IndexOf(column);
		}
		public void Insert(int index, GanttColumnBase column) {
			this.InnerList.Insert(index, column);
		}
		protected override Type GetKnownType() {
			return typeof(GanttColumnBase);
		}
	}
}
