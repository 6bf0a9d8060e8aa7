/*
 * Gantt event arguments for custom client properties; both constructors pass straight to the base,
 * one with a property dictionary.
 */
namespace DevExpress.Web.ASPxGantt {
    using DevExpress.Data;
    using System;
    using System.Collections.Generic;

    public class GanttCustomJSPropertiesEventArgs:CustomJSPropertiesEventArgs {
        public GanttCustomJSPropertiesEventArgs():base() { }

        public GanttCustomJSPropertiesEventArgs(Dictionary<string, Object> properties):base(properties) { }
    }
}
