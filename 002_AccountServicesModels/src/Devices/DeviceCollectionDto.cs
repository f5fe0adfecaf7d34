/*
 * Wraps a sequence of DeviceDto items with no paging fields.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Devices
{
    public class DeviceCollectionDto
    {
        public IEnumerable<DeviceDto> Devices
        {
            get;
            set;
        }
    }
}
