/*
 * Describes recurrence patterns as a chain of classes, each adding fields to its parent. Daily has
 * start, end, occurrence count and interval. Weekly adds a day of week, Monthly adds a day number,
 * a weekly occurrence and a switch between them, and Yearly adds a month. Each GetClientInfo takes
 * its parent's hashtable and adds its own keys, so a Yearly result holds every key in the chain.
 * Assign copies the parent's fields before its own, and leaves subclass fields unchanged when the
 * source is a less derived type.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using DevExpress.Web.ASPxGantt;

namespace DevExpress.Web.ASPxGantt {
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Daily {
		protected static string startKey = "start";
		protected static string endKey = "end";
		protected static string occurrenceKey = "occurenceCount";
		protected static string intervalKey = "interval";

		[Description(""), DefaultValue(null), NotifyParentProperty(true), Editor(typeof(System.ComponentModel.Design.DateTimeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public DateTime? Start { get; set; }
		
		[Description(""), DefaultValue(null), NotifyParentProperty(true), Editor(typeof(System.ComponentModel.Design.DateTimeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public DateTime? End { get; set; }
		
		[Description(""), DefaultValue(0), NotifyParentProperty(true)]
		public int OccurrenceCount { get; set; }
		
		[Description(""), DefaultValue(1), NotifyParentProperty(true)]
		public int Interval { get; set; } = 1;

		protected internal virtual object GetClientInfo() {
			Hashtable info = new Hashtable();
			// Start and End are left out when null, while OccurrenceCount and Interval are always
			// written. For example, a Daily with only Interval 2 yields just the occurrence count
			// 0 and interval 2.
			if(Start.HasValue) {
				info[startKey] = Start;
			}
			if(End.HasValue) {
				info[endKey] = End;
			}
			info[occurrenceKey] = OccurrenceCount;
			info[intervalKey] = Interval;
			return info;
		}

		public virtual void Assign(Daily source) {
			if(source != null) {
				Start = source.Start;
				End = source.End;
				Interval = source.Interval;
				OccurrenceCount = source.OccurrenceCount;
			}
		}
	}

	public class Weekly : Daily {
		protected static string dayOfWeekKey = "dayOfWeek";

		[Description(""), NotifyParentProperty(true)]
		public DayOfWeek DayOfWeek { get; set; }

		protected internal override object GetClientInfo() {
			Hashtable hashTable = base.GetClientInfo() as Hashtable;
			if(hashTable != null) {
				// DayOfWeek is sent as its integer value, for example Sunday as 0 and Monday as 1.
				hashTable[dayOfWeekKey] = (int)DayOfWeek;
			}
			return hashTable;
		}

		public override void Assign(Daily source) {
			base.Assign(source);
			// A plain Daily source copies only the base fields and leaves DayOfWeek as it was.
			Weekly weekly = source as Weekly;
			if(weekly != null) {
				DayOfWeek = weekly.DayOfWeek;
			}
		}
	}

	public class Monthly : Weekly {
		protected static string dayKey = "day";
		protected static string dayOfWeekOccurrenceKey = "dayOfWeekOccurance";
		protected static string calculateByDayOfWeekKey = "calculateByDayOfWeek";

		[Description(""), DefaultValue(1), NotifyParentProperty(true)]
		public int Day { get; set; } = 1;

		[Description(""), NotifyParentProperty(true)]
		public DayOfWeekMonthlyOccurrence DayOfWeekOccurrence { get; set; }

		[Description(""), DefaultValue(false), NotifyParentProperty(true)]
		public bool CalculateByDayOfWeek { get; set; }

		protected internal override object GetClientInfo() {
			Hashtable hashTable = base.GetClientInfo() as Hashtable;
			if(hashTable != null) {
				// Day and the day-of-week fields are all sent whatever CalculateByDayOfWeek holds,
				// so all of them reach the client.
				hashTable[dayKey] = Day;
				hashTable[calculateByDayOfWeekKey] = CalculateByDayOfWeek;
				hashTable[dayOfWeekOccurrenceKey] = (int)DayOfWeekOccurrence;
			}
			return hashTable;
		}

		public override void Assign(Daily source) {
			base.Assign(source);
			Monthly monthly = source as Monthly;
			if(monthly != null) {
				Day = monthly.Day;
				DayOfWeekOccurrence = monthly.DayOfWeekOccurrence;
				CalculateByDayOfWeek = monthly.CalculateByDayOfWeek;
			}
		}
	}

	public class Yearly : Monthly {
		protected static string monthKey = "month";

		[Description(""), DefaultValue(Month.January), NotifyParentProperty(true)]
		public Month Month { get; set; }

		protected internal override object GetClientInfo() {
			Hashtable hashTable = base.GetClientInfo() as Hashtable;
			if(hashTable != null) {
				hashTable[monthKey] = (int)Month;
			}
			return hashTable;
		}

		public override void Assign(Daily source) {
			base.Assign(source);
			Yearly yearly = source as Yearly;
			if(yearly != null) {
				Month = yearly.Month;
			}
		}
	}
}
