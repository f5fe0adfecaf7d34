// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.ViewModels): view models the
// sections fill for their views, and the word-count comparison of Bible versions. The bitmaps of the graphs and word
// clouds are drawn by the views, which are not part of this stand-in: GetBitmap returns what a view put there.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.ViewModels
{
	/// <summary>
	/// A view model whose view draws a bitmap of it.
	/// </summary>
	public class GenericViewModelWithBitmap
	{
		/// <summary>
		/// The bitmap the view drew, or null.
		/// </summary>
		public BitmapSource Bitmap
		{
			get { return (BitmapSource) m_bitmap; }
			set { m_bitmap = value; }
		}

		public BitmapSource GetBitmap()
		{
			return Bitmap;
		}

		// Held as an object so that the class loads where WPF is missing (Mono); only the bitmap's users need WPF.
		object m_bitmap;
	}

	/// <summary>
	/// A label under a river graph.
	/// </summary>
	public sealed class RiverGraphLabel
	{
		public RiverGraphLabel(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}

	/// <summary>
	/// A river graph: a band per resource whose width at each point is its value there.
	/// </summary>
	public sealed class RiverGraphViewModel : GenericViewModelWithBitmap
	{
		public RiverGraphViewModel(List<RiverGraphLabel> labels, ReadOnlyCollection<ReadOnlyCollection<double>> values)
		{
			Labels = labels.AsReadOnly();
			Values = values;
		}

		public ReadOnlyCollection<RiverGraphLabel> Labels { get; }

		public ReadOnlyCollection<ReadOnlyCollection<double>> Values { get; }
	}

	/// <summary>
	/// A resource named in a tip.
	/// </summary>
	public sealed class VectorResourceTag
	{
		public VectorResourceTag(string title, string resourceId)
		{
			Title = title;
			ResourceId = resourceId;
		}

		public string Title { get; }

		public string ResourceId { get; }
	}

	/// <summary>
	/// The label of a point of a version comparison: a resource, and the resources that read the same.
	/// </summary>
	public sealed class VectorResourceTipLabel
	{
		public VectorResourceTipLabel(string title, string resourceId)
		{
			Title = title;
			ResourceId = resourceId;
			ResourceInformation = new List<VectorResourceTag> { new VectorResourceTag(title, resourceId) };
		}

		public string Title { get; }

		public string ResourceId { get; }

		/// <summary>
		/// The resource and the resources that read the same.
		/// </summary>
		public List<VectorResourceTag> ResourceInformation { get; }
	}

	/// <summary>
	/// How a text query matches.
	/// </summary>
	public sealed class TextMatchSettings
	{
		public CaseSensitivity CaseSensitivity { get; set; }

		public LanguageInfo LanguageInfo { get; set; }

		public TextMatch TextMatch { get; set; }
	}

	/// <summary>
	/// Loads the images of web pages for the views.
	/// </summary>
	public sealed class ImageLoader
	{
	}

	/// <summary>
	/// Picks the Bibles to compare.
	/// </summary>
	public sealed class ResourcePickerViewModel : INotifyPropertyChanged, IDisposable
	{
		public static readonly string ResourceProviderProperty = "ResourceProvider";

		public ResourcePickerViewModel(LibraryCatalog libraryCatalog, VersifiedResourceManager versifiedResourceManager, AsyncWorkGroup workGroup)
		{
			LibraryCatalog = libraryCatalog;
			VersifiedResourceManager = versifiedResourceManager;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public LibraryCatalog LibraryCatalog { get; }

		public VersifiedResourceManager VersifiedResourceManager { get; }

		/// <summary>
		/// The data type of the resources offered.
		/// </summary>
		public DataType DataType { get; private set; }

		/// <summary>
		/// The lists offered.
		/// </summary>
		public ReadOnlyCollection<ResourceListProvider> ResourceListProviders { get; set; }

		/// <summary>
		/// The list picked.
		/// </summary>
		public ResourceListProvider ResourceProvider { get; private set; }

		public void SetDataType(DataType dataType)
		{
			DataType = dataType;
		}

		public void SetResourceProvider(ResourceListProvider provider)
		{
			if (ResourceProvider == provider)
				return;
			ResourceProvider = provider;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ResourceProviderProperty));
		}

		public void Dispose()
		{
		}
	}
}

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// Compares the words of Bible versions.
	/// </summary>
	public static class VectorDifferenceUtility
	{
		/// <summary>
		/// The count of each word (folded to lower case) of each resource's text for the reference.
		/// </summary>
		public static List<IDictionary<string, int>> GetListSources(ReadOnlyCollection<Resource> resources, DataTypeReference reference, Culture culture, IWorkState workState)
		{
			return resources.Select(resource => CountWords(BibleUtility.GetBibleTextForReference(resource, reference, workState), culture)).ToList();
		}

		/// <summary>
		/// What the catalog knows of each resource (just the id for one it doesn't know).
		/// </summary>
		public static List<ResourceInfo> GetResourceInfo(LibraryCatalog libraryCatalog, ReadOnlyCollection<Resource> resources)
		{
			return resources.Select(r => libraryCatalog.GetResourceInfo(r.ResourceId, ResourceFieldSet.AbbreviatedTitle) ?? new ResourceInfo { ResourceId = r.ResourceId, Title = r.ResourceId }).ToList();
		}

		/// <summary>
		/// For each pair of sources (first with second, first with third...), the percentage of words they share,
		/// with the number of words of the pair.
		/// </summary>
		public static List<TupleStruct<double, int>> GetPairPercentages(List<IDictionary<string, int>> sources)
		{
			var list = new List<TupleStruct<double, int>>();
			for (int i = 0; i < sources.Count; i++)
			{
				for (int j = i + 1; j < sources.Count; j++)
				{
					int shared = sources[i].Sum(kvp => Math.Min(kvp.Value, sources[j].GetValueOrDefault(kvp.Key)));
					int total = Math.Max(sources[i].Values.Sum(), sources[j].Values.Sum());
					list.Add(TupleStruct.Create(total == 0 ? 0.0 : 100.0 * shared / total, total));
				}
			}
			return list;
		}

		/// <summary>
		/// For each verse of the reference and each resource, how far the resource's words stand from the words of
		/// all the resources there, the values of a verse adding up to one.
		/// </summary>
		public static void GenerateVersionDifferences(DataTypeReference reference, ReadOnlyCollection<Resource> resources, Culture culture, IWorkState workState, out ReadOnlyCollection<DataTypeReference> references, out ReadOnlyCollection<ReadOnlyCollection<double>> normalized)
		{
			var verses = new List<DataTypeReference>();
			var bible = reference as Sytato.DataTypes.Bible.BibleReference;
			if (bible != null)
			{
				for (var verse = bible.FirstVerse; verse != null && !workState.Canceled; verse = verse.NextVerse)
				{
					verses.Add(verse);
					if (verse == bible.LastVerse)
						break;
				}
			}
			else
			{
				verses.Add(reference);
			}

			var rows = resources.Select(r => new List<double>()).ToList();
			foreach (DataTypeReference verse in verses)
			{
				var counts = resources.Select(r => CountWords(BibleUtility.GetBibleTextForReference(r, verse, workState), culture)).ToList();
				var all = counts.SelectMany(c => c).GroupBy(kvp => kvp.Key).ToDictionary(g => g.Key, g => g.Sum(kvp => kvp.Value));
				var distances = counts.Select(c => 1.0 - Cosine(c, all)).ToList();
				double sum = distances.Sum();
				for (int i = 0; i < rows.Count; i++)
					rows[i].Add(sum == 0 ? 0 : distances[i] / sum);
			}
			references = verses.AsReadOnly();
			normalized = rows.Select(r => r.AsReadOnly()).ToList().AsReadOnly();
		}

		static IDictionary<string, int> CountWords(string text, Culture culture)
		{
			return WordBreaker.GetWords(text ?? "", culture).Select(w => w.ToString().ToLowerInvariant())
				.GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count());
		}

		static double Cosine(IDictionary<string, int> left, IDictionary<string, int> right)
		{
			double dot = left.Sum(kvp => (double) kvp.Value * right.GetValueOrDefault(kvp.Key));
			double norm = Math.Sqrt(left.Values.Sum(v => (double) v * v)) * Math.Sqrt(right.Values.Sum(v => (double) v * v));
			return norm == 0 ? 1.0 : dot / norm;
		}
	}
}
