using System.Collections.Generic;

namespace Lorvinix.DeviceServices.Models
{
	/// <summary>
	/// The platforms the service knows, the names a device's Kind may take.
	/// </summary>
	public class PlatformCollectionDto
	{
		/// <summary>
		/// The platform names.
		/// </summary>
		public IEnumerable<string> Platforms { get; set; }
	}
}
