/*
 * Wraps a sequence of RegistrationDto items, without offset, limit or total.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Devices
{
    public class RegistrationCollectionDto
    {
        public IEnumerable<RegistrationDto> Registrations
        {
            get;
            set;
        }
    }
}
