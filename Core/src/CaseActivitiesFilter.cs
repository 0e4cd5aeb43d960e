/*
 * Holds the criteria for listing a case's activities, defaulting to a window from a week before to
 * a week after today and to the signed-in user as responsible.
 */
using System;
using Core.Repository;
using Domain;
using Newtonsoft.Json;

namespace Core
{
    public class CaseActivitiesFilter
    {
        public bool FilterByDates;
        public DateTime FromDate;
        public DateTime ToDate;
        public string SearchString;
        public string Responsible;
        public string Category;

        public CaseActivitiesFilter()
        {
            FilterByDates = true;
            FromDate = DateTime.Today.AddDays(-7);
            ToDate = DateTime.Today.AddDays(7);
            // CoreContext.Current.CurrentUser must be set before this constructor runs.
            Responsible = CoreContext.Current.CurrentUser.Signature;
        }
    }
}
