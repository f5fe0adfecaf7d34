/*
 * Links a device, by its required DeviceId, to an application name and a notification token; Id is
 * nullable, so it can be left unset.
 */
namespace AccountServices.Models.Devices
{
    public class RegistrationDto
    {
        public int? Id
        {
            get;
            set;
        }

        public int DeviceId
        {
            get;
            set;
        }

        public string Application
        {
            get;
            set;
        }

        public string NotificationToken
        {
            get;
            set;
        }
    }
}
