/*
 * Defines the string keys for Gantt view settings, editing and validation settings, client model
 * info, work-time rules, mappings and strip lines, in one static class so every use shares one
 * literal.
 */
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt.Internal {
	using DevExpress.Web.Internal;
	public static class GanttListClientStateProperties {
		public const string GanttViewSettingsKey = "ganttViewSettings";
		public const string GanttSettingsEditingKey = "settingsEditing";
		public const string GanttValidationSettingsKey = "settingsValidation";
		public const string ClientModelInfoKey = "clientModelInfo";
		public const string WorkTimeRulesKey = "workTimeRules";
		public const string Mappings = "mappings";
		public const string StripLinesKey = "settingsStripLines";
	}
}
