/*
 * Describes a device by nullable id, hardware id string, optional user id, name and kind; Kind is
 * a free-text string rather than an enum.
 */
namespace AccountServices.Models.Devices
{
    public class DeviceDto
    {
        public int? Id
        {
            get;
            set;
        }

        public string HardwareId
        {
            get;
            set;
        }

        public int? UserId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Kind
        {
            get;
            set;
        }
    }
}
