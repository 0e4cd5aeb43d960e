/*
 * A filter's resource choices, each paired with whether it is selected; Resources gives the
 * selected ServerIds and is derived on each read, not serialized separately.
 */
using System.Collections.Generic;
using System.Linq;
using Domain;
using Newtonsoft.Json;

namespace Core
{
    public class AppointmentFilter
    {
        [JsonIgnore]
        public List<KeyValuePair<Resource, bool>> AvailableResources { get; set; }

        public List<int> Resources
        {
            // Recomputed on every read, so it always reflects the current flags in
            // AvailableResources.
            get { return AvailableResources.Where(r => r.Value).Select(r => r.Key.ServerId).ToList(); }
        }

        public AppointmentFilter()
        {
            AvailableResources = new List<KeyValuePair<Resource, bool>>();
        }
    }
}
