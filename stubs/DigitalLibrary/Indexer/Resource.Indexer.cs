// Stand-in for the desktop program (Sytato.DigitalLibrary): the version of a resource (the first line of its file).
namespace Sytato.DigitalLibrary
{
	public partial class Resource
	{
		/// <summary>
		/// The version of the resource.
		/// </summary>
		public string Version { get; set; }
	}
}
