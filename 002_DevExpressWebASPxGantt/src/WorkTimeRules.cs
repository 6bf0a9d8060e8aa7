/*
 * Models work time rules: each rule pairs a recurrence pattern with a work-day flag and a list of
 * time ranges. RuleBase creates its recurrence in its constructor through the abstract
 * CreateRecurrence. Each of the four concrete rules returns the matching recurrence class and
 * exposes it under that narrower type. The collection's GetClientInfo calls each rule's
 * GetClientInfo, which calls its recurrence's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Web.ASPxGantt;
using System.Linq;
using System.Web.UI;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxGantt {
	public class WorkTimeRange {
		public TimeSpan Start { get; set; }
		public TimeSpan End { get; set; }
	}

	public abstract class RuleBase : CollectionItem {
		public RuleBase() {
			// CreateRecurrence is a virtual call made from the constructor, so overrides run
			// before any subclass constructor body. They must not rely on subclass state; the
			// overrides shown here only call new.
			Recurrence = CreateRecurrence();
			WorkTimeRanges = new List<WorkTimeRange>();
		}

		[Description(""), DefaultValue(true), NotifyParentProperty(true)]
		public bool IsWorkDay { get; set; } = true;
		protected Daily Recurrence { get; private set; }

		[Description(""), PersistenceMode(PersistenceMode.InnerProperty),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<WorkTimeRange> WorkTimeRanges { get; private set; }

		protected abstract Daily CreateRecurrence();

		protected internal virtual object GetClientInfo() {
			Hashtable hashTable = new Hashtable();
			hashTable["recurrence"] = Recurrence.GetClientInfo();
			// The type sent is the lower-cased class name, for example "monthly" for a
			// MonthlyRule, so renaming a recurrence class changes this value.
			hashTable["recurrenceType"] = Recurrence.GetType().Name.ToLower();
			hashTable["isWorkDay"] = IsWorkDay;
			// Each range becomes an anonymous object with Start and End as TimeSpans; an empty
			// list gives an empty array.
			hashTable["workTimeRanges"] = WorkTimeRanges.Select(r => new { r.Start, r.End }).ToArray();
			return hashTable;
		}

		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RuleBase rule = source as RuleBase;
			if(rule != null) {
				// The recurrence is filled in place rather than replaced, so the type made by
				// CreateRecurrence is kept. Copying a MonthlyRule into a WeeklyRule fills only the
				// Daily and Weekly fields.
				Recurrence.Assign(rule.Recurrence);
				IsWorkDay = rule.IsWorkDay;
				WorkTimeRanges.Clear();
				// The list is refilled with the source's range objects themselves, so both rules
				// then share the same WorkTimeRange instances.
				WorkTimeRanges.AddRange(rule.WorkTimeRanges);
			}
		}
	}

	public class DailyRule : RuleBase {
		[Description(""), PersistenceMode(PersistenceMode.InnerProperty),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new Daily Recurrence { get { return base.Recurrence; } }

		protected override Daily CreateRecurrence() {
			return new Daily();
		}
	}

	public class WeeklyRule : RuleBase {
		[Description(""), PersistenceMode(PersistenceMode.InnerProperty),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new Weekly Recurrence { get { return base.Recurrence as Weekly; } }

		protected override Daily CreateRecurrence() {
			return new Weekly();
		}
	}

	public class MonthlyRule : RuleBase {
		[Description(""), PersistenceMode(PersistenceMode.InnerProperty),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new Monthly Recurrence { get { return base.Recurrence as Monthly; } }

		protected override Daily CreateRecurrence() {
			return new Monthly();
		}
	}

	public class YearlyRule : RuleBase {
		[Description(""), PersistenceMode(PersistenceMode.InnerProperty),
		 DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new Yearly Recurrence { get { return base.Recurrence as Yearly; } }

		protected override Daily CreateRecurrence() {
			return new Yearly();
		}
	}

	[Editor("DevExpress.Web.Design.CommonDesignerEditor, DevExpress.Web.v20.1.Design, Version=20.1.8.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", "System.Drawing.Design.UITypeEditor,System.Drawing")]
	public class WorkTimeRulesCollection : Collection {
		public WorkTimeRulesCollection(IWebControlObject webControlObject) : base(webControlObject) { }

		protected IList List { get { return this; } }

		public new RuleBase this[int index] { get { return List[index] as RuleBase; } }

		public void Add(RuleBase rule) {
			List.Add(rule);
		}

		public void AddRange(params RuleBase[] rules) {
			// EndUpdate sits in finally so the update bracket is closed even if an Add throws
			// partway through.
			this.BeginUpdate();
			try {
				foreach(var rule in rules) this.List.Add(rule);
			} finally {
				EndUpdate();
			}
		}

		public void Insert(int index, RuleBase rule) {
			List.Insert(index, rule);
		}
		public void Remove(RuleBase rule) {
			List.Remove(rule);
		}
		public int IndexOf(RuleBase rule) {
			return List.IndexOf(rule);
		}

		protected override void OnChanged() {
			base.OnChanged();
		}

		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete(index, value);
		}

		protected override Type GetKnownType() {
			return typeof(RuleBase);
		}

		protected internal virtual object GetClientInfo() {
			// OfType skips any item that is not a RuleBase, so each array entry is one rule's
			// hashtable.
			return List.OfType<RuleBase>().Select(r => r.GetClientInfo()).ToArray();
		}
	}
}
