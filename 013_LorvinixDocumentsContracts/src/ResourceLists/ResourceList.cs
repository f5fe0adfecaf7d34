namespace Lorvinix.Documents.Contracts.ResourceLists {
	using System;
	using Sytato.Utility;
	using Newtonsoft.Json;

	using System.IO;

	[JsonConverter( typeof(ResourceListJsonConverter) )]
	public abstract partial class ResourceList: IHasEquivalence<ResourceList> {
		#region JSON serialized properties

		/// <summary>
		/// Each subclass returns a fixed kind. The same name is written under KeyForKind and is
		/// used to choose the subclass when loading.
		/// </summary>
		[JsonProperty( PropertyName = "kind", NullValueHandling = NullValueHandling.Ignore )]
		public abstract ResourceListKind Kind { get; }

		#endregion

		/// <summary>
		/// Converts this ResourceList's properties to a keyed dictionary of Strings, Int16s, DateTimes, Booleans, and
		/// other IDictionary objects.
		/// </summary>
		/// <returns>
		/// A new ParametersDictionary object containing all the values of this List Value as a dictionary.
		/// </returns>
		public abstract ParametersDictionary ToParametersDictionary();

		/// <summary>
		/// Validates this ResourceList. Subclasses of ResourceList should override this method to provide
		/// specific validation logic. Subclasses should call the base validation method to ensure basic
		/// validation logic is performed.
		/// </summary>
		/// <exception cref="SyncItemException">Thrown if this ResourceList is invalid in any way.</exception>
		public abstract void Validate();

		protected abstract bool IsEquivalentToCore(ResourceList other);

		protected abstract ResourceList CloneCore();

		/// <summary>
		/// For JSON serialization use ONLY!
		/// </summary>
		protected ResourceList() {
		}

		/// <summary>
		/// Kinds are compared first, so IsEquivalentToCore only sees lists of the same kind.
		/// </summary>
		public bool IsEquivalentTo(ResourceList other) {
			return other != null && other.Kind == this.Kind && IsEquivalentToCore(other);
		}

		/// <summary>
		/// Subclasses supply CloneCore, so Clone returns the runtime subclass.
		/// </summary>
		public ResourceList Clone() {
			return CloneCore();
		}

		/// <summary>
		/// Instantiates the correct subclass of ResourceList from a <see cref="ParametersDictionary"/> object.
		/// </summary>
		/// <param name="pd">Dictionary containing</param>
		/// <exception cref="InvalidDataException">
		/// Thrown if the <paramref name="pd"/> object does not contain enough data about the type of list to be
		/// read or if the list kind is not recognized by the method.
		/// </exception>
		public static ResourceList LoadFromParametersDictionary( ParametersDictionary pd ) {
			string resourceListString;
			// Without a kind, there is no way to tell which subclass to build.
			if ( !pd.TryGetValue( ResourceList.KeyForKind, out resourceListString ) )
				throw new InvalidDataException( "Kind was not found while loading ResourceList from ParametersDictionary." );

			// Parsing is case-sensitive, so the stored text must match the enum name exactly as
			// ToString writes it.
			ResourceListKind listKind = EnumUtility.Parse<ResourceListKind>(resourceListString, CaseSensitivity.CaseSensitive);
			
			// Adding a new kind requires a case here. Otherwise loading it throws
			// InvalidDataException.
			switch ( listKind ) {
				case ResourceListKind.All :
					return new AllResourceList( pd );
				case ResourceListKind.ByDataType:
					return new ByDataTypeResourceList( pd );
				case ResourceListKind.Collection:
					return new CollectionResourceList( pd );
				case ResourceListKind.Composite:
					return new CompositeResourceList( pd );
				case ResourceListKind.GroupedText :
					return new GroupedTextResourceList( pd );
				case ResourceListKind.Multiple:
					return new MultipleResourceList( pd );
				case ResourceListKind.MyContent :
					return new MyContentResourceList( pd );
				case ResourceListKind.Open :
					return new OpenResourceList( pd );
				case ResourceListKind.Single :
					return new SingleResourceList( pd );
				case ResourceListKind.Top :
					return new TopResourceList( pd );
				default:
					throw new InvalidDataException( "Unknown resource list kind" );
			}
			
		}

		protected ResourceList(ResourceList source) {
		}
	}
}
