/*
 * Sorts three kinds of grammatical models into a fixed display order by looking up each model's
 * label in a shared ranking list; labels later in the list come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Microsoft.CSharp;
using Sytato.DigitalLibrary.Guides;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public static class GrammaticalRelationshipsUtility
	{
        /// <summary>
        /// Rank list read back to front: the last entry sorts first. Matching is exact and
        /// case-sensitive.
        /// </summary>
        private static readonly ReadOnlyCollection<string> s_collOrder = new List<string> {
            "WithPrepositionalObject",
            "PrepositionalObject",
            "ModifiedWord",
            "ModifierAdjectival",
            "AdjunctOf",
			"Other",
            "Accusitive",
            "Gentive",
            "Dative",
            "Nominative",
            "Articular",
            "WithNegator",
            "WithAdverb",
            "ObjectOf",
            "WithObject",
            "Object",
            "AddresseeOf",
            "WithAddressee",
			"SubjectOf",
			"WithSubject",
            "Subject",
			"Predicator",
			"Adjectival",
			"WithAdjective",
			"WithVerb",
		}.AsReadOnly();

        public static IEnumerable<UsageSummaryContextModel> OrderModels(IEnumerable<UsageSummaryContextModel> seqModels)
        {
			// Descending on the index puts "WithVerb" (24) before "Subject" (20). Unlisted or null
			// titles get -1 and go last. Ties keep input order, and the sort runs only when the
			// result is enumerated.
			return (from m in seqModels orderby s_collOrder.IndexOf(m.Title) descending select m);
        }

        public static IEnumerable<GrammaticalContextModel> OrderModels(IEnumerable<GrammaticalContextModel> seqModels)
        {
			return (from m in seqModels orderby s_collOrder.IndexOf(m.Title) descending select m);
        }

        public static IEnumerable<GrammaticalConstituentModel> OrderModels(IEnumerable<GrammaticalConstituentModel> seqModels)
        {
			// Ranks constituents by DisplayText rather than Title.
			return (from m in seqModels orderby s_collOrder.IndexOf(m.DisplayText) descending select m);
        }
    }
}
