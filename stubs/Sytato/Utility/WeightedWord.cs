// Stand-in for the maker's utility library: the words of a word cloud, each with its spellings and a weight. Only what
// the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// A spelling of a word and how often it occurs.
	/// </summary>
	public class WordVariant
	{
		public WordVariant(string text, int count)
		{
			Text = text ?? throw new ArgumentNullException(nameof(text));
			Count = count;
		}

		public string Text { get; }

		public int Count { get; }
	}

	/// <summary>
	/// A word with a weight (how prominent it is, e.g. its size in a word cloud).
	/// </summary>
	public class WeightedWord
	{
		/// <summary>
		/// The word of the variants whose weight is <see cref="CalculateWeight"/> of the counts.
		/// </summary>
		/// <param name="variants">The spellings; the most frequent one is the word's content.</param>
		/// <param name="count">How often the word occurs.</param>
		/// <param name="total">How often all words occur (or how many items there are).</param>
		public WeightedWord(IEnumerable<WordVariant> variants, int count, int total)
			: this(variants, total == 0 ? 0.0 : (double) count / total)
		{
		}

		/// <summary>
		/// The word of the variants with the weight.
		/// </summary>
		public WeightedWord(IEnumerable<WordVariant> variants, double weight)
		{
			m_variants = variants.ToList().AsReadOnly();
			if (m_variants.Count == 0)
				throw new ArgumentException("A word needs a variant.", nameof(variants));
			Weight = weight;
		}

		/// <summary>
		/// The weight of a word that occurs <paramref name="count"/> times in <paramref name="steps"/> steps of a
		/// passage among <paramref name="total"/> occurrences of all words: the share of the occurrences, raised for words
		/// found in more of the passage; 0 when there is nothing to count.
		/// </summary>
		public static double CalculateWeight(int count, int steps, int total)
		{
			if (count <= 0 || total <= 0)
				return 0.0;
			double dShare = (double) count / total;
			return steps <= 1 ? dShare : dShare * (1.0 + Math.Log(Math.Min(count, steps), 2.0));
		}

		/// <summary>
		/// The text shown for the word: its most frequent spelling (the first of equals).
		/// </summary>
		public string Content => m_variants.OrderByDescending(x => x.Count).First().Text;

		public double Weight { get; }

		public override string ToString()
		{
			return Content;
		}

		readonly ReadOnlyCollection<WordVariant> m_variants;
	}
}
