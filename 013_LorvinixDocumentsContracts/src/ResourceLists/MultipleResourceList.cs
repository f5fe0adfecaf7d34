/*
 * Implements a resource list made of explicit resource IDs. It can be built from a
 * ParametersDictionary and written back to one as a comma-joined string. It also validates each
 * ID, compares by its ID sequence and clones through the base class's CloneCore pattern.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
	public class MultipleResourceList : ResourceList
	{
		public MultipleResourceList()
		{
		}

		/// <summary>
		/// Throws InvalidDataException when the "ResourceIds" key is absent. The split drops empty
		/// entries, so "a,,b," yields [a, b] and an empty value yields an empty collection.
		/// </summary>
		public MultipleResourceList(ParametersDictionary pd)
		{
			string resourceIds;

			if (!pd.TryGetValue("ResourceIds", out resourceIds))
			{
				throw new InvalidDataException("ResourceIds not found while loading MultipleResourceList from ParametersDictionary");
			}

			ResourceIds = new ReadOnlyCollection<string>(resourceIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public override ResourceListKind Kind
		{
			get { return ResourceListKind.Multiple; }
		}

		[JsonProperty("resourceIds", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> ResourceIds { get; set; }

		public new MultipleResourceList Clone()
		{
			return (MultipleResourceList)CloneCore();
		}

		public override ParametersDictionary ToParametersDictionary()
		{
			var pd = new ParametersDictionaryBuilder();
			pd.Add("", "Multiple");
			// Joined with commas to mirror the split in the dictionary constructor, so only IDs
			// that contain no comma come back unchanged.
			pd.Add("ResourceIds", StringUtility.Join(ResourceIds, ","));
			return pd.ToParametersDictionary();
		}

		/// <summary>
		/// A null collection fails first. Then each ID is checked in order, and the first illegal
		/// one throws with that ID in the message.
		/// </summary>
		public override void Validate()
		{
			if (ResourceIds == null)
			{
				throw new SyncItemException("ResourceIds cannot be null.");
			}

			foreach (string id in ResourceIds)
			{
				if (!ResourceIdUtility.IsLegalId(id))
				{
					throw new SyncItemException("Multiple Resource List contains illegal resource ID '" + id + "'.");
				}
			}
		}

		protected override bool IsEquivalentToCore(ResourceList other)
		{
			var that = other as MultipleResourceList;
			// The `as` cast makes a list of any other kind compare as not equivalent.
			return that != null && ResourceIds.AreEqual(that.ResourceIds);
		}

		protected override ResourceList CloneCore()
		{
			return new MultipleResourceList(this);
		}

		private MultipleResourceList(MultipleResourceList source)
			: base(source)
		{
			// ReadOnlyCollection wraps the source's list rather than copying its elements, and its
			// constructor throws if ResourceIds is null.
			ResourceIds = new ReadOnlyCollection<string>(source.ResourceIds);
		}
	}
}
