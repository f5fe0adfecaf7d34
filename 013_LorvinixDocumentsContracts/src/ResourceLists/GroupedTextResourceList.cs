namespace Lorvinix.Documents.Contracts.ResourceLists {
	using System;
	using System.Collections.ObjectModel;
	using Sytato.Utility;
	using Lorvinix.Sync;
	using Newtonsoft.Json;

	using System.IO;

	/// <summary>
	/// Resource list with a title and an explicit set of resource ids.
	/// </summary>
	public sealed class GroupedTextResourceList: ResourceList {

		#region JSON serialized properties

		[JsonProperty( PropertyName = "title", NullValueHandling = NullValueHandling.Ignore )]
		public string Title { get; set; }

		[JsonProperty( PropertyName = "resourceIds", NullValueHandling = NullValueHandling.Ignore )]
		public ReadOnlyCollection<string> ResourceIds { get; set; }

		#endregion

		public override ResourceListKind Kind {
			get { return ResourceListKind.GroupedText; }
		}

		public GroupedTextResourceList() {
		}
		/// <summary>
		/// Initializes a new <see cref="GroupedTextResourceList"/> object using the provided
		/// <see cref="ParametersDictionary"/>.
		/// </summary>
		/// <param name="pd">Dictionary with which to read values. If this method does not
		/// find Strings stored at the Title and ResourceGroupIds keys, then this method
		/// with throw an Exception.</param>
		public GroupedTextResourceList(ParametersDictionary pd) {

			string title;
			// Both keys are required. A missing key throws before any field is set.
			if ( !pd.TryGetValue( "Title" , out title) )
				throw new InvalidDataException( "Title not found while loading GroupedTextResourceList from ParametersDictionary" );
			string resourceGroupIds;
			if ( !pd.TryGetValue( "ResourceIds", out resourceGroupIds ) )
				throw new InvalidDataException( "ResourceIds not found while loading GroupedTextResourceList from ParametersDictionary" );

			this.Title = title;
			// Empty entries are dropped, so a blank string or a trailing comma gives no ids. For
			// example, "a,,b," gives a and b.
			ResourceIds = new ReadOnlyCollection<string>( resourceGroupIds.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ) );
		}

		/// <summary>
		/// Returns a new GroupedTextResourceList with the same values as this GroupedTextResourceList.
		/// </summary>
		/// <returns>A new GroupedTextResourceList with the same values as this GroupedTextResourceList</returns>
		public new GroupedTextResourceList Clone() {
			return (GroupedTextResourceList)CloneCore();
		}

		/// <summary>
		/// Converts this GroupedTextResourceList to a <see cref="ParametersDictionary"/> by storing the Title
		/// at the Title key and the ResourceIds at the ResourceIds key as a comma-delimited string with no
		/// that trailing comma.
		/// </summary>
		/// <returns>A new ParametersDictionary which contains the Title and ResourceIds as described above.</returns>
		public override ParametersDictionary ToParametersDictionary() {
			var pdb = new ParametersDictionaryBuilder();
			// Kind is written under KeyForKind so LoadFromParametersDictionary can rebuild this
			// subclass.
			pdb.Add(ResourceList.KeyForKind, ResourceListKind.GroupedText.ToString());
			pdb.Add("Title", this.Title);
			// Comma is the separator that the constructor splits on, so the ids are assumed to
			// contain no commas.
			pdb.Add("ResourceIds", this.ResourceIds.Join(","));
			return pdb.ToParametersDictionary();
		}

		/// <summary>
		/// Validates this GroupedTextResourceList to ensure it is a valid resource list. Checks to make sure
		/// the Title is not null and the every resource ID is a valid resource ID. If this method throws
		/// an exception, this resource list is not a valid resource list and will not be accepted by the server.
		/// </summary>
		/// <exception cref="SyncItemException">Thrown if this GroupedTextResourceList is invalid.</exception>
		public override void Validate() {
			// An empty title is accepted; only null is rejected.
			if ( this.Title == null )
				throw new SyncItemException( "GroupedText resource list must have a Title set." );
			if ( this.ResourceIds == null )
				throw new SyncItemException( "ResourceIds cannot be null" );
			// Every id must be legal, and the first illegal id throws.
			foreach ( var id in this.ResourceIds )
				if ( !ResourceIdUtility.IsLegalId(id) )
					throw new SyncItemException( "GroupedText resource list contains an invalid resource ID: '" + id + "'" );
		}

		protected override bool IsEquivalentToCore(ResourceList other ) {
			var o = other as GroupedTextResourceList;
			return o != null && o.Title == this.Title && o.ResourceIds.AreEqual(this.ResourceIds);
		}

		protected override ResourceList CloneCore() {
			return new GroupedTextResourceList(this);
		}

		private GroupedTextResourceList(GroupedTextResourceList source): base(source) {
			this.Title = source.Title;
			// The clone shares the same read-only ids collection instance as the source.
			ResourceIds = source.ResourceIds;
		}
	}
}
