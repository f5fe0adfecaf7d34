namespace Lorvinix.DeviceServices.Models
{
	/// <summary>
	/// Error body returned by the device service with a failure status.
	/// </summary>
	public class DeviceError
	{
		/// <summary>
		/// What went wrong.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// The name of the exception the service raised.
		/// </summary>
		public string ExceptionType { get; set; }
	}
}
