/*
 * Resource list that selects resources by a data type string, with a display title. It converts to
 * and from a ParametersDictionary and is read from JSON under the "byDataType" kind. It also gives
 * the ResourceList base its Kind, cloning and equivalence.
 */
using System.IO;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
	public sealed class ByDataTypeResourceList : ResourceList
	{
		public ByDataTypeResourceList()
		{
		}

		public ByDataTypeResourceList(ParametersDictionary pd)
		{
			string titleValue;
			// Title is required here, but DataType is optional and may stay null, which Validate
			// later rejects.
			if (!pd.TryGetValue("Title", out titleValue))
				throw new InvalidDataException("Title not found while loading ByDataTypeResourceList from ParametersDictionary");
			Title = titleValue;

			DataType = pd.GetValueOrDefault("DataType");
		}

		public override ResourceListKind Kind
		{
			get {return ResourceListKind.ByDataType;}
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty("dataType", NullValueHandling = NullValueHandling.Ignore)]
		public string DataType { get; set; }

		public ByDataTypeResourceList Clone()
		{
			return (ByDataTypeResourceList) CloneCore();
		}

		public override ParametersDictionary ToParametersDictionary()
		{
			var builder = new ParametersDictionaryBuilder();
			builder.Add("", "ByDataType");
			builder.Add("Title", Title);
			// DataType is written only when non-null, which matches the constructor treating it as
			// optional.
			DataType.IfNotNull(x => builder.Add("DataType", x));
			return builder.ToParametersDictionary();
		}

		public override void Validate()
		{
			// Title may be empty but not null, whereas DataType must be non-empty.
			if (Title == null)
			{
				throw new SyncItemException("ByDataType resource list must have a Title set.");
			}
			if (string.IsNullOrEmpty(DataType))
			{
				throw new SyncItemException("ByDataType resource list must have a DataType set.");
			}
		}

		protected override bool IsEquivalentToCore(ResourceList other)
		{
			var byDataType = other as ByDataTypeResourceList;
			// Compares only Title and DataType, so a list of another ResourceList kind is never
			// equivalent.
			return byDataType != null
				   && byDataType.Title == Title
				   && byDataType.DataType == DataType;
		}

		protected override ResourceList CloneCore()
		{
			return new ByDataTypeResourceList(this);
		}

		private ByDataTypeResourceList(ByDataTypeResourceList source)
			: base(source)
		{
			Title = source.Title;
			DataType = source.DataType;
		}
	}
}
