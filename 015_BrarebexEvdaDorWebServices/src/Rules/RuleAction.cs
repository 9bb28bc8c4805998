/*
 * The action part of a rule: a spam score rejection threshold, a processing type, and lists of
 * filter and action references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.MailValidation.Extensibility;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	[Serializable]
	[KnownType(typeof(MailProcessingType))]
	[KnownType(typeof(FilterReference))]
	[KnownType(typeof(ActionReference))]
	public class RuleAction
	{
		public int SclRejectionThreshold { get; set; }

		public MailProcessingType ProcessingType { get; set; }

		public List<FilterReference> Filters { get; set; }

		/// <summary>
		/// The setter is private, so only the constructors assign the list; callers change its
		/// contents, not the reference.
		/// </summary>
		public List<ActionReference> Actions { get; private set; }

		/// <summary>
		/// Defaults are a threshold of 0, processing type Pass, and empty filter and action lists.
		/// </summary>
		public RuleAction()
		{
			Filters = new List<FilterReference>();
			Actions = new List<ActionReference>();

			SclRejectionThreshold = 0;
			ProcessingType        = MailProcessingType.Pass;
		}

		/// <summary>
		/// Both sequences are copied with ToList; a null filter or actions argument throws
		/// ArgumentNullException.
		/// </summary>
		public RuleAction(int scl, MailProcessingType processingType, IEnumerable<FilterReference> filter, IEnumerable<ActionReference> actions)
		{
			SclRejectionThreshold = scl;
			ProcessingType        = processingType;

			Filters = filter.ToList();
			Actions = actions.ToList();
		}
	}
}
