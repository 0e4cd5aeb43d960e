/*
 * Criteria for the cases list: a date window from a month before to a month after today, free
 * text, and which resources are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain;
using Newtonsoft.Json;

namespace Core
{
	public class CasesFilter
	{	
        public bool FilterByDates;
        public DateTime FromDate;
        public DateTime ToDate;
        public string SearchString;

        [JsonIgnore]
        public List<KeyValuePair<Resource, bool>> AvailableResources { get; set; }
        /// <summary>
        /// Ids of the resources marked true. AvailableResources must be filled first, or Where
        /// throws on null. Because AvailableResources is JsonIgnore, JSON output carries only these
        /// ids.
        /// </summary>
        public List<int> ResourcesIds
        {
            get
            {
                return AvailableResources.Where(r => r.Value).Select(r => r.Key.ServerId).ToList();
            }

        }

        public CasesFilter()
	    {	        
            FilterByDates = true;
            FromDate = DateTime.Today.AddMonths(-1);
            ToDate = DateTime.Today.AddMonths(1);
	    }
	}
}
