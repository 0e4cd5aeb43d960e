/*
 * Keeps one shared filter over agenda appointments: Initialize fills resource, category and type
 * choices plus a seven-day window, and FilterList loads that window from the repository, caches
 * it, then applies search, type, hearing, done, resource, category and upcoming filters before
 * ordering. Appointments spanning several days get one copy per day inside the loaded window, both
 * in the cache and in the shown list. Add, remove and update edit the cache so the next FilterList
 * without a window change reflects them without a database read. Selected resource ids persist in
 * the registry through StoreFilter and are read back by Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Extensions;
using Core.Repository;
using Core.Utils;
using Domain;

namespace Core
{
    /// <summary>
    ///     Saving and loading filter appointments
    /// </summary>
    public class AppointmentsFilterManager
    {
        /// <summary>
        /// Registry key shared by StoreFilter and ReadResource for the list of selected resource
        /// ids.
        /// </summary>
        private const string FilterPrefKey = "filter_prefs_key";
        /// <summary>
        /// Window of the last database load; FilterList compares it with From and To to decide
        /// whether to reload, and the range checks and per-day copies use it rather than From and
        /// To.
        /// </summary>
        private DateTime _from;
        private DateTime _to;
        /// <summary>
        /// Cache of the last load plus its per-day copies; null until the first FilterList load,
        /// and the add and remove methods need it loaded.
        /// </summary>
        private List<Appointment> _appointments;
        /// <summary>
        /// Invoked once Initialize has set every default.
        /// </summary>
        public Action OnFilterReady;
        private static AppointmentsFilterManager _instance;
        /// <summary>
        /// Appointments whose trimmed Category equals this marker are kept whenever a category
        /// filter is active.
        /// </summary>
        private readonly string[] _additionalCategory = { "-" };

        #region Properties

        /// <summary>
        /// Only appointments of these types pass, grouped in this list's order before Order
        /// rearranges them.
        /// </summary>
        public List<AppointmentType> AvailableTypes { get; set; }
        public List<KeyValuePair<Resource, bool>> AvailableResources { get; set; }
        public List<KeyValuePair<SystemTableEntity, bool>> AvailableCategory { get; set; }
        /// <summary>
        /// Replaced at the end of every FilterList call with the busy dates of From's month.
        /// </summary>
        public List<DateTime> BusyDays { get; set; }
        public bool OnlyNextEvents { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        /// <summary>
        /// Setting it moves the whole window, for example a value of March 3 gives From March 3 and
        /// To March 10, which makes the next FilterList reload.
        /// </summary>
        public DateTime Date
        {
            get { return From; }
            set
            {
                From = value;
                To = From.AddDays(7);
            }
        }

        public string SearchString { get; set; }
        public bool OnlyMineHearings { get; set; }
        public bool ExcludeDone { get; set; }
        #endregion

        /// <summary>
        /// Instances come only from Current.
        /// </summary>
        private AppointmentsFilterManager()
        {
            
        }

        /// <summary>
        /// Removes every cached entry with a matching Id, not just the first, and reports whether
        /// any was removed.
        /// </summary>
        public bool RemoveAppointmentFromList(Appointment appointment)
        {
            return _appointments.RemoveAll(a => a.Id == appointment.Id) > 0;
        }

        /// <summary>
        /// Per-day copies inside the loaded window are added first; the appointment itself joins
        /// the cache only if its own date lies in that window.
        /// </summary>
        public void AddAppointmentToList(Appointment appointment)
        {
            var missingApps = AddMissingAppointments(appointment);

            if (missingApps != null)
                _appointments.AddRange(missingApps);

            if (!IsAppointmentInRange(appointment))
                return;

            _appointments.Add(appointment);
        }

        /// <summary>
        /// Removing by Id and re-adding rebuilds the per-day copies for the appointment's new
        /// dates.
        /// </summary>
        public void UpdateAppointmentFromList(Appointment appointment)
        {
            RemoveAppointmentFromList(appointment);
            AddAppointmentToList(appointment);
        }

        /// <summary>
        /// Gets the singleton filter
        /// </summary>
        public static AppointmentsFilterManager Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppointmentsFilterManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Resets the filter instance
        /// </summary>
        public static void Reset()
        {
           // The next Current read creates a blank instance whose null AvailableResources makes
           // FilterList run Initialize again.
           _instance = null;
        }
        /// <summary>
        /// Initialices the filter
        /// </summary>
        public static async Task Initialize()
        {
            // Null when nothing was stored; then only the current user starts selected, which
            // needs CurrentUser set.
            var resourceIds = Current.ReadResource();

            var resources = await RepoManager.ResourceRepo.GetAllAsync(true);

            if (resources != null)
            {
                Current.AvailableResources = new List<KeyValuePair<Resource, bool>>();
                foreach (var resource in resources)
                    Current.AvailableResources.Add(new KeyValuePair<Resource, bool>(resource,
                        resourceIds == null ? resource.ServerId == CoreContext.Current.CurrentUser.ServerId :
                            resourceIds.Contains(resource.ServerId)));
            }

            // Every category starts unselected, so the category filter stays inactive until one is
            // chosen.
            var categories = await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.Category);

            if (categories != null)
            {
                Current.AvailableCategory = new List<KeyValuePair<SystemTableEntity, bool>>();
                foreach (var category in categories)
                    Current.AvailableCategory.Add(new KeyValuePair<SystemTableEntity, bool>(category, false));
            }

            // The window starts at the current time of day; the range checks use only its date.
            Current.From = DateTime.Now;
            Current.To = DateTime.Now.AddDays(7);

            // All five types start enabled.
            Current.AvailableTypes = new List<AppointmentType> { AppointmentType.Hearing, AppointmentType.Canceled, 
                AppointmentType.Todo, AppointmentType.Appointment, AppointmentType.Absence };
            Current.OnlyNextEvents = false;
            Current.ExcludeDone = false;
            Current.OnlyMineHearings = false;
            Current.ForceRefresh = false;
            Current.BusyDays = new List<DateTime>();

            Current.OnFilterReady?.Invoke();
        }

        /// <summary>
        /// When set, the next FilterList reloads from the database and clears it.
        /// </summary>
        public bool ForceRefresh { get; set; }

        /// <summary>
        /// Builds a copy for each day from the later of NotificationDate and the window start up to
        /// the day before OrganizerDate, keeping only in-window copies; for example window March 1
        /// to 8, NotificationDate February 27 and OrganizerDate March 4 give copies dated March 1,
        /// 2 and 3.
        /// </summary>
        private List<Appointment> AddMissingAppointments(Appointment appointment)
        {
            var dateFrom = _from.Date;
            var dateTo = _to.Date;

            //if NotificationDate < _from.Date then NotificationDate = _from.Date
            DateTime iniDate = appointment.NotificationDate.Date < dateFrom ? dateFrom : appointment.NotificationDate.Date;

            // Whole days between the start day and OrganizerDate; zero or negative means a
            // single-day appointment, and null is returned.
            var dateDifference = (appointment.OrganizerDate.Date - iniDate).Days;

            if (dateDifference < 1)
                return null;

            var missingDateAppointments = new List<Appointment>();

            Appointment newAppointment = null;

            for (var i = 0; i < dateDifference; i++)
            {
                newAppointment = new Appointment();
                Appointment.Clone(appointment, newAppointment, true);
                newAppointment.AppointmentDate = iniDate.AddDays(i);
                if (IsAppointmentInRange(newAppointment))
                    missingDateAppointments.Add(newAppointment);
            }

            return missingDateAppointments;
        }

        /// <summary>
        /// Compares against midnight of both ends, so both ends are inclusive when AppointmentDate
        /// carries no time of day.
        /// </summary>
        private bool IsAppointmentInRange(Appointment appointment)
        {
            return appointment.AppointmentDate >= _from.Date && appointment.AppointmentDate <= _to.Date;
        }

        /// <summary>
        /// Filter the appoitment list
        /// </summary>
        /// <param name="myList">If you dont pass a list it will return one automagically</param>
        /// <param name="forceDbAccess">Forces the filter to access the database</param>
        /// <returns></returns>
        public async Task<List<Appointment>> FilterList(IList<Appointment> myList = null, bool forceDbAccess = false)
        {
            var hasToAddMissingDays = false;

            // Lazily initializes on first use and after Reset.
            if (AvailableResources == null)
                await Initialize();

            // Without a reload the filters start from the cache itself; each filter below builds a
            // new list, so the cache is not narrowed.
            var queryableList = _appointments;

            // Example: moving Date changes From, so From differs from _from and the window is read
            // again.
            if ((_from != From || _to != To || _appointments == null || ForceRefresh) || forceDbAccess)
            {
                ForceRefresh = false;
                hasToAddMissingDays = true;
                //this block forces the use of the database
                queryableList = await RepoManager.AppointmentRepo.GetAllListAppointments(From, To, true);
                _from = From;
                _to = To;
                _appointments = queryableList.ToList();
            }
            //otherwise, the appointments variable will have the list that need to be filtered


            if (!string.IsNullOrWhiteSpace(SearchString))
                queryableList = FilterSearch(queryableList);

            // An appointment type listed twice here would add its appointments twice.
            if (AvailableTypes != null)
            {
                var aux =  new List<Appointment>();

                foreach (var appType in AvailableTypes)
                    aux.AddRange(queryableList.Where(app => app.Type == appType));
                queryableList = aux;
            }

            // Only hearings are narrowed, to those whose Responsible equals the current user's
            // Signature; other types pass untouched.
            if (OnlyMineHearings)
                queryableList = queryableList.Where(app => app.Type != AppointmentType.Hearing || app.Responsible == CoreContext.Current.CurrentUser.Signature).ToList();

            if (AvailableTypes.Contains(AppointmentType.Todo) && this.ExcludeDone)
                queryableList = queryableList.Where(app => app.Type != AppointmentType.Todo || !app.Done).ToList();

            // An appointment passes when any of its resource links points to a selected resource,
            // so selecting none empties the list.
            if (AvailableResources != null)
            {
                var enabledResources = AvailableResources.Where(res => res.Value)
                    .Select(res => res.Key.ServerId).ToList();
                var aux = new List<Appointment>();

                foreach (var appointment in queryableList)
                {
                    // Appointments without resource links never pass this filter.
                    if (appointment.ResourceAppointments == null)
                        continue;

                    if (appointment.ResourceAppointments.Any(ra => enabledResources.Contains(ra.ResourceId)))
                        aux.Add(appointment);
                }
                queryableList = aux;
            }

            if (AvailableCategory != null)
            {
                // With no category selected this step is skipped and every category passes.
                if (AvailableCategory.Any(c => c.Value))
                {
                    var toQuery = new List<KeyValuePair<SystemTableEntity, bool>>();
                    foreach (var categoryItem in AvailableCategory)
                    {
                        // Selected entries sharing an Acronym are taken once, so an appointment is
                        // not added twice for the same acronym.
                        if (categoryItem.Value && toQuery.All(item => item.Key.Acronym != categoryItem.Key.Acronym))
                        {
                            toQuery.Add(categoryItem);
                        }
                    }

                    var aux = new List<Appointment>();

                    foreach (var cat in toQuery)
                        aux.AddRange(queryableList.Where(app => app.Category == cat.Key.Acronym).ToList());

                    // The marker category is always appended, even when no selected category
                    // matches it.
                    foreach (var additionalCat in _additionalCategory)
                        aux.AddRange(queryableList.Where(app=> app.Category?.Trim() == additionalCat).ToList());
                    

                    queryableList = aux;
                }
            }

            // Compares with today's midnight, so appointments earlier today still count as
            // upcoming.
            if (OnlyNextEvents)
            {
                queryableList = queryableList.Where(app => app.AppointmentDate >= DateTime.Now.Date).ToList();
            }

            // Missing days are added only after a database load; cached lists already hold the
            // copies from that load. They are made for every loaded appointment, so the cache keeps
            // those the filters leave out of this list.
            if (hasToAddMissingDays)
            {
                List<Appointment> missingAppointments = null;
                // Copies are built from the whole cache, not just the filtered list, so the cache
                // keeps copies for appointments this call filters out.
                foreach (var appointment in _appointments)
                {
                    var tmpMissingAppointments = AddMissingAppointments(appointment);

                    if (tmpMissingAppointments != null)
                    {
                        if (missingAppointments == null)
                            missingAppointments = new List<Appointment>();

                        missingAppointments.AddRange(tmpMissingAppointments);
                    }
                }

                if (missingAppointments != null)
                {
                    //remove from "view-list" the appointments, because they have a different date in
                    //the database
                    var shownIds = queryableList.Select(a => a.Id).ToList();
                    // Drops shown appointments whose stored date lies outside the loaded window;
                    // their per-day copies stand in for them.
                    queryableList.RemoveAll((a) => { return !IsAppointmentInRange(a); });
                    queryableList.AddRange(missingAppointments.Where(a => shownIds.Contains(a.Id)));

                    //do the same to the "core-list"
                    _appointments.RemoveAll((a) => { return !IsAppointmentInRange(a); });
                    _appointments.AddRange(missingAppointments);
                }



            }

            queryableList = Order(queryableList);

            // The caller's list is refilled in place with the ordered result.
            if (myList != null)
            {
                myList.Clear();
                foreach (var item in queryableList) myList.Add(item);
            }


            // Read after the list is built; it depends only on From, not on the filters.
            this.BusyDays = await RepoManager.AppointmentRepo.MonthBusyDates(From, true);

            return queryableList;
        }

        public static List<Appointment> Order(List<Appointment> appointmentsList)
        {
            appointmentsList = appointmentsList.OrderBy(a => a.AppointmentDate).ToList();
            var orderedList = new List<Appointment>();
            var subList = new List<Appointment>();

            foreach (var appointmentGroup in appointmentsList.GroupBy(a => a.AppointmentDate))
            {
                foreach (var typeGroup in appointmentGroup.GroupBy(a => a.Type))
                {
                    if (typeGroup.Key == AppointmentType.Todo)
                        subList.AddRange(typeGroup.OrderByDescending(a => a.NotificationDayCounter()).ThenBy(a => a.StartHour).ToList());
                    else
                        subList.AddRange(typeGroup.OrderBy(a => a.StartHour.TimeToString()).ToList());
                }

                // Types outside these five are not copied into the result.
                orderedList.AddRange(subList
                    .Where(app => app.Type == AppointmentType.Hearing || app.Type == AppointmentType.Absence).ToList());
                orderedList.AddRange(subList.Where(app => app.Type == AppointmentType.Canceled).ToList());
                orderedList.AddRange(subList.Where(app => app.Type == AppointmentType.Appointment).ToList());
                orderedList.AddRange(subList.Where(app => app.Type == AppointmentType.Todo).ToList());

                subList.Clear();
            }
            return orderedList;
        }

        /// <summary>
        /// With no ids given, stores the currently selected resources; Initialize reads them back
        /// to preselect resources.
        /// </summary>
        public void StoreFilter(List<int> availableResourcesIds = null)
        {
            if (availableResourcesIds == null)
            {
                availableResourcesIds = AvailableResources.Where(r => r.Value).Select(r => r.Key.ServerId).ToList();
            }
            CoreContext.Current.Registry.Store(FilterPrefKey, availableResourcesIds);
        }


        /// <summary>
        /// Null when nothing was stored, which Initialize treats as selecting only the current
        /// user.
        /// </summary>
        public List<int> ReadResource()
        {
            return CoreContext.Current.Registry.Read<List<int>>(FilterPrefKey, null);
        }

        /// <summary>
        /// Knows if the agenda is pointing to a resource, or is busy because the current user is pointed
        /// in the current selected appointment
        /// </summary>
        /// <returns><c>true</c> if this instance has unavailable resources; otherwise, <c>false</c>.</returns>
        public bool HasUnavailableResources()
        {
// ReSharper disable once UnusedVariable
            var s = AppSettings.Instance;
            // Tells whether a selected resource's appointments are not synced locally. Example:
            // enabled resources [5], selected current user 1 and resource 7; after dropping 1,
            // resource 7 is not in [5], so true.
            var currentResourceId = CoreContext.Current.CurrentUser.ServerId;
            var syncAvailableResources = AppSettings.Instance.AppointmentEnabledResources;

            // Without a stored enabled list nothing is reported as unavailable.
            if (syncAvailableResources == null)
                return false;

            // Copied to a new list, so the removal below leaves AvailableResources unchanged.
            var selectedResources = AvailableResources.Where(r => r.Value).ToList();

            /*
            Scenarios:
                1. the current user is selected and the there is only one
                 resource selected (zero means all selected)
            */
            if (selectedResources.Count == 1)
            {
                // Only the current user selected means their own appointments, which are always
                // available.
                if (selectedResources[0].Key.ServerId == currentResourceId)
                    return false;
            }

            //Scenario 2: the other resources except current user are always not synchronized
            selectedResources.RemoveAll(r => r.Key.ServerId == currentResourceId);


            /* Scenario 3:
               This is an exception
               When no resource is set in the sync options, they have to synchronize all resources
               there are, so, if there is a selected resource, the user can not see the agenda
            */

            return (syncAvailableResources.Count == 0 || selectedResources.Any(r=> !syncAvailableResources.Contains(r.Key.ServerId)));
        }

        /// <summary>
        /// An appointment matches when every search word appears in its description, or every word
        /// appears in its folder name; words split across the two fields do not match.
        /// </summary>
        protected List<Appointment> FilterSearch(List<Appointment> appointments)
        {
            var filteredAppointments = new List<Appointment>();

            if(appointments == null || !appointments.Any())
                return filteredAppointments;

            // Search words are split on single spaces, blanks dropped, and uppercased to match the
            // uppercased fields.
            var searchKeys = SearchString.Split(' ').Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.ToUpper()).ToList();

            if(!searchKeys.Any())
                return filteredAppointments;
            
            filteredAppointments = appointments.Where(a =>
            {
                // A blank description excludes the appointment even when its folder name would
                // match.
                if (string.IsNullOrWhiteSpace(a.Description))
                    return false;

                var desc = a.Description.ToUpper();
                var fdescr = string.Empty;

                if (a.Folder != null && !string.IsNullOrWhiteSpace(a.Folder.Name))
                    fdescr = a.Folder.Name.ToUpper();

                var foundInDescription = true;
                var foundInFolderName = true;

                foreach (var k in searchKeys)
                {
                    foundInDescription &= desc.Contains(k);
                    foundInFolderName &= fdescr.Contains(k);

                    // Stops checking words once neither field can still match.
                    if(!foundInFolderName && !foundInDescription)
                        break;
                }

                return foundInDescription || foundInFolderName;
            }).ToList();

            return filteredAppointments;
        }
    }
}
