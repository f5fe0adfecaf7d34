// Stand-in for the maker's utility library: the distances between items described by word counts. Only what the
// guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.Utility
{
	/// <summary>
	/// The pairwise distances of labelled items: 0 for the same words in the same proportions, 1 for no word in common.
	/// </summary>
	public class DistanceMatrix<T>
	{
		private DistanceMatrix(ReadOnlyCollection<T> labels, double[,] distances)
		{
			Labels = labels;
			m_distances = distances;
		}

		/// <summary>
		/// The matrix of the items: label i goes with the word counts of source i; the distance is one minus the cosine
		/// of the count vectors.
		/// </summary>
		public static DistanceMatrix<T> ComputeVectors(IList<T> labels, IList<IDictionary<string, int>> sources)
		{
			if (labels.Count != sources.Count)
				throw new ArgumentException("Each label needs a source.", nameof(sources));
			int nCount = labels.Count;
			var distances = new double[nCount, nCount];
			for (int i = 0; i < nCount; i++)
			{
				for (int j = i + 1; j < nCount; j++)
					distances[i, j] = distances[j, i] = 1.0 - Cosine(sources[i], sources[j]);
			}
			return new DistanceMatrix<T>(labels.ToList().AsReadOnly(), distances);
		}

		public ReadOnlyCollection<T> Labels { get; }

		/// <summary>
		/// The distance of the items at the two indexes.
		/// </summary>
		public double GetDistance(int nIndex1, int nIndex2)
		{
			return m_distances[nIndex1, nIndex2];
		}

		private static double Cosine(IDictionary<string, int> left, IDictionary<string, int> right)
		{
			double dDot = left.Where(kvp => right.ContainsKey(kvp.Key)).Sum(kvp => (double) kvp.Value * right[kvp.Key]);
			double dNorm = Math.Sqrt(left.Values.Sum(n => (double) n * n)) * Math.Sqrt(right.Values.Sum(n => (double) n * n));
			return dNorm == 0.0 ? (left.Count == 0 && right.Count == 0 ? 1.0 : 0.0) : dDot / dNorm;
		}

		readonly double[,] m_distances;
	}
}
