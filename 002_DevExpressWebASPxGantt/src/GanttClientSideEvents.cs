/*
 * Exposes the gantt's CustomCommand client handler as a string property. The value is stored and
 * read through the base handler storage under that name. The name is also added to the base list
 * of event names.
 */
namespace DevExpress.Web.ASPxGantt {
	using System.Collections.Generic;
	using System;
	using DevExpress.Web.Data;
	using System.ComponentModel;
	using DevExpress.Utils.Design;
	public class GanttClientSideEvents : CallbackClientSideEventsBase {
		[
		DefaultValue(""),
		Localizable(false),
		Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", "System.Drawing.Design.UITypeEditor,System.Drawing"),
		DXDescription("DevExpress.Web.Localization.ClientSideEventsDescription_CustomCommand"),
        NotifyParentProperty(true)
        ]
		public string CustomCommand {
			get { return GetEventHandler("CustomCommand"); }
			set { SetEventHandler("CustomCommand", value); }
		}
		/// <summary>
		/// The inherited names are added first, and CustomCommand is appended after them.
		/// </summary>
		protected override void AddEventNames(List<string> names) {
			base.AddEventNames(names);
			names.Add("CustomCommand");
		}
	}
}
