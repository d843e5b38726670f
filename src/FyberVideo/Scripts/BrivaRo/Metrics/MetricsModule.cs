using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.Metrics
{
	/// <summary>
	/// Base for analytics back ends; every virtual is a no-op, so subclasses override only what
	/// they support.
	/// </summary>
	public class MetricsModule
	{
		List<string> m_FilterList;

		public virtual void Init(Dictionary<string, object> lInitParams = null) { }

		//unity calls these on pausing, but not all module types need to be pausing/resuming.
		public virtual void ApplicationPaused(bool lPausedState) {}
		
		/// <summary>
		/// Keeps the caller's list reference, so later edits to that list change filtering.
		/// </summary>
		public void SetCategoryFilter(List<string> lFilterList)
		{
			m_FilterList = lFilterList;
		}

		// General use method for logging things... do not rely on parameters to be respected.
		// Some analytic plugins do not support all event parameter types.
		public virtual void LogEvent(string lCategory, string lName, Dictionary<string, object> lParams) {}

		//Quite simply, this is the general entry point for purchases within your game.
		//Do not reply on individual parameters being respected/used/recorded exactly as they are, some analytic backends
		//use different term-structures from others.
		public virtual void LogTransaction(string lCategory, string lProductId, decimal lPrice, string lCurrency, string lReceipt, string lSignature){}

		public bool CanLogEventCategory(string lEventCategory)
		{
			// Works as an allow list: with no filter set, no category passes.
			return m_FilterList != null && m_FilterList.Contains(lEventCategory);
		}

		public virtual void Dispose() { }
	}
}
