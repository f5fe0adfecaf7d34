namespace Lorvinix.Documents.Contracts.ResourceLists {
	using System;

	public abstract partial class ResourceList {
		/// <summary>
		/// The key under which every list writes its kind in its parameters dictionary: the empty key.
		/// </summary>
		public static readonly string KeyForKind = String.Empty;
	}
}
