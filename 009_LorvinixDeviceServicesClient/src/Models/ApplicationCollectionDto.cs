using System.Collections.Generic;

namespace Lorvinix.DeviceServices.Models
{
	/// <summary>
	/// The applications the service knows, the names a registration's Application may take.
	/// </summary>
	public class ApplicationCollectionDto
	{
		/// <summary>
		/// The application names.
		/// </summary>
		public IEnumerable<string> Applications { get; set; }
	}
}
