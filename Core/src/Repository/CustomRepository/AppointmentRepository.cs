/*
 * Reads, filters and deletes appointments in the local SQLite store, and fills them with their
 * folder, judicial data, contacts, resources and costs from sibling repositories reached through
 * RepoManager. Calendar views use MonthBusyDates, which lists the dates covered by visible
 * appointments, and GetAllListAppointments, which builds light Appointment objects from one joined
 * query. Both drop rows by the current filter selections or by resource read permissions, and both
 * show unfinished, already started to-dos on today's date. Non-local deletes remove resource links
 * and costs before the appointment rows. The instant-sync overrides load pending children before
 * sending and replace the local children with the synced entity's children afterwards.
 */
using Core.SAL.DTO;
using Core.Utils;
using Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace Core.Repository.CustomRepository
{
    class AppointmentRepository : BaseSyncRepository<Appointment, AppointmentDto>, IAppointmentRepository
    {
        protected override string EntityName => "appointments";

        /// <summary>
        /// Flat row for the joined query in GetAllListAppointments. The aliased columns
        /// (AppointmentId, FolderName, ContactName, ContactLastname) map onto these properties by
        /// name. Folder, judicial and contact fields stay null when a left join finds no match.
        /// </summary>
        private class AppointmentListElement
        {
            public int AppointmentId { get; set; }
            public string Description { get; set; }
            public DateTime OrganizerDate { get; set; }
            public DateTime NotificationDate { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public DateTime StartHour { get; set; }
            public DateTime Length { get; set; }
            public bool Done { get; set; }
            public string Responsible { get; set; }
            public AppointmentType Type { get; set; }
            public string Category { get; set; }
            public string FolderName { get; set; }
            public string RoleNumber { get; set; }
            public string AuthorityCity { get; set; }
            public string SubProcedure { get; set; }
            public bool Reserved { get; set; }
            public string ContactName { get; set; }
            public string ContactLastname { get; set; }
            public bool HasPerformance { get; set; }
        }

        /// <summary>
        /// Reloads the stored appointment by its local Id and attaches its folder and judicial
        /// data, person, contact, resources and costs. It returns what Appointment.Clone gives for
        /// the loaded object and the passed one. The caller's AppointmentDate and NotificationDate
        /// are captured first so that any value other than DateTime.MinValue overrides the stored
        /// one.
        /// </summary>
        public async Task<Appointment> FillAppointmentInfo(Appointment appointment, bool localChanges = true)
        {
            var actualOrganizerDate = appointment.AppointmentDate;
            var actualNotificationDate = appointment.NotificationDate;
            var tmp = await FindAsync(a => a.Id == appointment.Id, localChanges);

            // FolderId, PersonId and ContactId are matched against ServerId. A zero id means no
            // link, and that lookup is skipped.
            if (tmp.FolderId != 0)
            {
                tmp.Folder = await RepoManager.FolderRepo.FindAsync(f => f.ServerId == tmp.FolderId, localChanges);
                var judicData = await RepoManager.JudicialDataRepo.FindAsync(j => j.FolderId == tmp.FolderId, localChanges);

                // Judicial data is attached only when both the folder and its judicial record are
                // found.
                if (tmp.Folder != null && judicData != null)
                {
                    tmp.Folder.JudicialData = judicData;
                }
            }

            if (tmp.PersonId != 0)
            {
                tmp.Person = await RepoManager.ContactRepo.FindAsync(c => c.ServerId == tmp.PersonId, localChanges);
            }
            if (tmp.ContactId != 0)
            {

                tmp.Contact = await RepoManager.ContactRepo.FindAsync(c => c.ServerId == tmp.ContactId, localChanges);
            }

            // Resource links and costs are matched on the local appointment Id, not on a server
            // id.
            tmp.ResourceAppointments = await RepoManager.ResourceAppointmentRepo.WhereAsync(ra => ra.AppointmentId == appointment.Id, localChanges);
            if (tmp.ResourceAppointments != null && tmp.ResourceAppointments.Count > 0)
            {
                // When there are no links, Resources is left as it came back from FindAsync.
                tmp.Resources = new List<Resource>();
                foreach (var ra in tmp.ResourceAppointments)
                {
                    // Each resource is read with localChanges true, whatever the caller passed.
                    tmp.Resources.Add(await RepoManager.ResourceRepo.FindAsync(r => r.ServerId == ra.ResourceId, true));
                }
            }

            tmp.Costs = await RepoManager.AppointmentCostRepo.WhereAsync(ac => ac.AppointmentId == appointment.Id, localChanges);
            // DateTime.MinValue marks "not set by the caller", so the stored date is kept in that
            // case.
            if (actualOrganizerDate != DateTime.MinValue)
            {
                tmp.AppointmentDate = actualOrganizerDate;
            }

            if (actualNotificationDate != DateTime.MinValue)
            {
                tmp.NotificationDate = actualNotificationDate;
            }
            return Appointment.Clone(tmp, appointment);
        }

        private static List<DateTime> AddMissingDates(DateTime from, DateTime to)
        {
            // Counts whole calendar days between the two dates. From 3 March to 6 March this gives
            // 3 and returns 3, 4, 5 and 6 March, so the end day is included. Reversed dates return
            // null rather than an empty list.
            var days = (to.Date - from.Date).Days;
            if (days < 0)
            {
                return null;
            }

            var ret = new List<DateTime>();
            for (var i = 0; i <= days; i++)
            {
                // AddDays keeps the time of day of from. A start of 3 March 14:00 yields 3 March
                // 14:00, 4 March 14:00 and so on, not midnights.
                ret.Add(from.AddDays(i));
            }

            return ret;
        }

        /// <summary>
        /// Narrows the list in place to the current filter selections. The first pass keeps only
        /// types listed in AvailableTypes and regroups the list in that order. A type listed twice
        /// adds its appointments twice.
        /// </summary>
        private static void ApplyFilters(List<Appointment> appointments)
        {
            if (appointments == null)
            {
                return;
            }

            var tmp = new List<Appointment>();
            foreach (var appType in AppointmentsFilterManager.Current.AvailableTypes)
            {
                tmp.AddRange(appointments.Where(app => app.Type == appType));
            }
            appointments.Clear();
            appointments.AddRange(tmp);

            // Keeps only appointments whose Responsible equals the Signature of a resource flagged
            // true. If no resource is flagged, every appointment is removed.
            var allRes = AppointmentsFilterManager.Current.AvailableResources.Where(res => res.Value).Select(res => res.Key.Signature).ToList();
            appointments.RemoveAll(app => !allRes.Contains(app.Responsible));

            // The category filter applies only when at least one category is flagged. In that case
            // appointments with no category are dropped as well.
            var allCategory = AppointmentsFilterManager.Current.AvailableCategory.Where(res => res.Value).Select(res => res.Key.Acronym).ToList();
            if (allCategory.Any())
            {
                appointments.RemoveAll(app => !allCategory.Contains(app.Category) || string.IsNullOrEmpty(app.Category));
            }
        }

        /// <summary>
        /// Returns the dates that carry a visible appointment for the month of monthDate. For 15
        /// May the range is 1 May to 31 May. With includePrevNext it widens to 1 April to 30 June:
        /// 31 May plus one day is 1 June, plus one month is 1 July, minus one day is 30 June.
        /// </summary>
        public async Task<List<DateTime>> MonthBusyDates(DateTime monthDate, bool includePrevNext = false)
        {
            var from = new DateTime(monthDate.Year, monthDate.Month, 1);
            var to = from.AddMonths(1).AddDays(-1);
            var today = DateTime.Now.Date;
            if (includePrevNext)
            {
                // from is shifted back only when it is not DateTime.MinValue, because
                // AddMonths(-1) there would throw.
                from = from == DateTime.MinValue ? from : from.AddMonths(-1);
                to = to == DateTime.MaxValue ? to : to.AddDays(1).AddMonths(1).AddDays(-1);
            }
            // Appointments already started (startDate <= today) are matched on their
            // notification-to-organizer span, and later ones on their start-to-organizer span. A
            // span matches if it contains from or to, or if organizerDate lies between them.
            // Unfinished to-dos whose endDate has passed are excluded, and so are rows marked
            // Deleted.
            var query = "select organizerDate, responsible, category, serverId, endDate, startDate, done, type, notificationDate, description from appointment " +
                "where ((startDate <= ? and ((? between notificationDate and organizerDate) or (? between notificationDate and organizerDate) or (organizerDate between ? and ?))) " +
                "or (startDate > ? and ((? between startDate and organizerDate) or (? between startDate and organizerDate) " +
                "or (organizerDate between ? and ?)))) and not (type  == ? and endDate < ? and done == ?) and state != ?";

            // The arguments fill the placeholders strictly in order: today, from, to, from, to for
            // the first branch, the same five for the second, then the to-do exclusion and the
            // state. Only the selected columns are populated on each Appointment.
            var appointments = await ReadConnection.QueryAsync<Appointment>(query, today, from, to, from, to, today, from, to, from, to, AppointmentType.Todo, today, false, SyncState.Deleted);
            var evTodoFeature = AppointmentsFilterManager.Current.AvailableTypes.Contains(AppointmentType.Todo);
            var evTodo = 0;
            if (evTodoFeature)
            {
                query = "select count(*) from Appointment where StartDate < ? and appointment.Type == ? and appointment.Done == ? and State != ?";
                evTodo = await ReadConnection.ExecuteScalarAsync<int>(query, today, AppointmentType.Todo, false, SyncState.Deleted);
            }
            ApplyFilters(appointments);
            List<DateTime> days = null;
            var ret = new List<DateTime>();
            ret.AddRange(appointments.Select(d => d.AppointmentDate.Date).Distinct().ToList());

            foreach (var appo in appointments)
            {
                // An unfinished to-do that has started gets today as its notification date, so its
                // span begins today.
                if (appo.Type == AppointmentType.Todo && !appo.Done && appo.StartDate <= today)
                {
                    appo.NotificationDate = today;
                }
                // A started appointment spans notification to organizer date, and a future one
                // spans start to end date. Both ends are clipped to the range. For example,
                // StartDate 25 May and EndDate 3 June in the May view give 25 to 31 May.
                var start = appo.StartDate <= today ? appo.NotificationDate : appo.StartDate;
                if (start < @from)
                {
                    start = @from;
                }
                var end = appo.StartDate <= today ? appo.OrganizerDate : appo.EndDate;
                if (end > to)
                {
                    end = to;
                }
                // An inverted span adds no dates. If no overdue to-do has been counted yet, it
                // bumps evTodo so that today is added. Otherwise it falls through to
                // AddMissingDates, which returns null when end lies on an earlier calendar day
                // than start.
                if (start > end && evTodo == 0)
                {
                    evTodo++;
                    continue;
                }
                // AddMissingDates includes the end day, which may also be one of the
                // AppointmentDate dates added before the loop. The result may contain duplicates.
                days = AddMissingDates(start, end);
                if (days != null)
                {
                    ret.AddRange(days);
                }
            }

            // Today is appended once. The list is neither sorted nor deduplicated.
            if (evTodo > 0)
            {
                ret.Add(today);
            }
            return ret;
        }

        /// <summary>
        /// A from of DateTime.MinValue becomes the current moment, time included. A to of
        /// DateTime.MinValue becomes from plus seven days. The query compares only the date parts.
        /// It matches spans that contain either bound, or organizer dates between them, and skips
        /// Deleted rows.
        /// </summary>
        async Task<List<Appointment>> IAppointmentRepository.GetAllListAppointments(DateTime from, DateTime to, bool includeChildren)
        {
            if (from == DateTime.MinValue)
            {
                from = DateTime.Now;
            }
            if (to == DateTime.MinValue)
            {
                to = from.AddDays(7);
            }
            List<Appointment> appointments = new List<Appointment>();
            var query = "select appointment.Id as AppointmentId, appointment.Description, appointment.OrganizerDate, appointment.StartHour, appointment.Length, appointment.Done, appointment.Responsible, appointment.Type, appointment.NotificationDate, appointment.Reserved, appointment.Category, appointment.StartDate, appointment.EndDate, appointment.HasPerformance, "
                + "folder.Name as FolderName, judicialData.RoleNumber, judicialData.AuthorityCity, judicialData.SubProcedure, contact.name as ContactName, contact.lastname as ContactLastname from ((appointment left outer join folder on folder.serverid == appointment.folderId) left outer join judicialdata on folder.serverid == judicialdata.folderid) left outer join contact on contact.id == appointment.contactid "
               + "where ((? between appointment.NotificationDate and appointment.OrganizerDate) or ((? between appointment.NotificationDate and appointment.OrganizerDate)) or ((appointment.OrganizerDate between ? and ?))) and appointment.State != ?";
            var records = await ReadConnection.QueryAsync<AppointmentListElement>(query, from.Date, to.Date, from.Date, to.Date, SyncState.Deleted);

            var today = DateTime.Now.Date;
            // When today lies outside the range, unfinished to-dos with an organizer date on or
            // before today are dropped. The remaining started, unfinished to-dos get today as
            // their notification date.
            if (to.Date < today || from.Date > today)
            {
                records.RemoveAll(a => a.Type == AppointmentType.Todo && a.OrganizerDate <= today && !a.Done);
                foreach (var todo in records.Where(a => a.Type == AppointmentType.Todo && a.StartDate <= today && !a.Done).ToList())
                {
                    todo.NotificationDate = today;
                }
            }
            else
            {
                // When today is inside the range, every unfinished to-do started before today is
                // fetched, whatever its dates. Rows already present are updated, and the others
                // are added, so overdue to-dos show in the current view.
                query = "select appointment.Id as AppointmentId, appointment.Description, appointment.OrganizerDate, appointment.StartHour, appointment.Length, appointment.Done, appointment.Responsible, appointment.Type, appointment.NotificationDate, appointment.Reserved, appointment.Category, appointment.StartDate, appointment.EndDate, appointment.HasPerformance, folder.Name as FolderName, judicialData.RoleNumber, judicialData.AuthorityCity, judicialData.SubProcedure, contact.name as ContactName, contact.lastname as ContactLastname from ((appointment left outer join folder on folder.serverid == appointment.folderId) left outer join judicialdata on folder.serverid == judicialdata.folderid) left outer join contact on contact.id == appointment.contactid "
                        + "where appointment.StartDate < ? and appointment.Type == ? and appointment.Done == ? and appointment.State != ?";

                var eventTodo = await ReadConnection.QueryAsync<AppointmentListElement>(query, today, AppointmentType.Todo, false, SyncState.Deleted);


                foreach (var todo in eventTodo)
                {
                    // Linear search over records for each overdue to-do.
                    var app = records.FirstOrDefault(a => a.AppointmentId == todo.AppointmentId);
                    if (app != null)
                    {
                        app.NotificationDate = today;
                        // The organizer date becomes the end day, or today if that day has passed.
                        // An end date three days ago gives today, and an end date in five days
                        // keeps that day.
                        app.OrganizerDate = app.EndDate.Date;
                        if (app.EndDate.Date < today)
                        {
                            app.OrganizerDate = today;
                        }
                    }
                    else
                    {
                        todo.NotificationDate = today;
                        todo.OrganizerDate = todo.EndDate.Date;
                        if (todo.EndDate.Date < today)
                        {
                            todo.OrganizerDate = today;
                        }

                        records.Add(todo);
                    }
                }
            }
            var appointmentResource = await RepoManager.ResourceRepo.GetAllAsync(true);
            // Maps each resource Signature to whether that resource may read appointments.
            // ToDictionary throws if two resources share a Signature or one is null.
            var appointmentResourceDict = appointmentResource.ToDictionary(r => r.Signature, r => PermissionsHelper.CanReadAppointments(r));

            foreach (var item in records)
            {
                // Only rows whose Responsible is a known resource with read permission are kept.
                // All other rows are dropped without notice.
                if (item?.Responsible != null && appointmentResourceDict.ContainsKey(item.Responsible) && appointmentResourceDict[item.Responsible])
                {
                    // Only these columns are copied. ServerId, FolderId, ContactId and the other
                    // fields keep their defaults, and AppointmentDate takes the organizer date.
                    var appointment = new Appointment()
                    {
                        Id = item.AppointmentId,
                        Description = item.Description,
                        AppointmentDate = item.OrganizerDate,
                        NotificationDate = item.NotificationDate,
                        StartDate = item.StartDate,
                        EndDate = item.EndDate,
                        StartHour = item.StartHour,
                        Length = item.Length,
                        Done = item.Done,
                        Responsible = item.Responsible,
                        Type = item.Type,
                        Reserved = item.Reserved,
                        Category = item.Category,
                        HasPerformance = item.HasPerformance
                    };
                    // A folder is built only with includeChildren and a non-blank name. Judicial
                    // data is attached only if at least one of its three fields is non-blank.
                    if (!string.IsNullOrWhiteSpace(item.FolderName) && includeChildren)
                    {
                        var folder = new Folder()
                        {
                            Name = item.FolderName
                        };
                        if (!string.IsNullOrWhiteSpace(item.RoleNumber) || !string.IsNullOrWhiteSpace(item.AuthorityCity) || !string.IsNullOrWhiteSpace(item.SubProcedure))
                        {
                            var judicData = new JudicialData()
                            {
                                RoleNumber = item.RoleNumber,
                                AuthorityCity = item.AuthorityCity,
                                SubProcedure = item.SubProcedure
                            };
                            folder.JudicialData = judicData;
                        }
                        appointment.Folder = folder;
                    }
                    if (includeChildren && !string.IsNullOrWhiteSpace(item.ContactName))
                    {
                        var contact = new Contact()
                        {
                            Name = item.ContactName,
                            LastName = item.ContactLastname
                        };
                        appointment.Contact = contact;
                    }
                    // The range check uses the original from and to, including their time of day.
                    if (!ValidAppointment(appointment, from, to))
                    {
                        continue;
                    }
                    if (includeChildren)
                    {
                        // Runs one resource-link query for each kept appointment when children are
                        // requested.
                        appointment.ResourceAppointments = await RepoManager.ResourceAppointmentRepo.WhereAsync(ra => ra.AppointmentId == appointment.Id, true);
                    }
                    appointments.Add(appointment);
                }
            }

            return appointments;
        }

        /// <summary>
        /// Returns true if StartDateTime lies within the range, or if either bound lies within
        /// NotificationDate to OrganizerDate. For to-dos the bounds are cut to midnight. A to-do at
        /// 09:00 today therefore passes when from is today at 15:30.
        /// </summary>
        private static bool ValidAppointment(Appointment appointment, DateTime fromDate, DateTime toDate)
        {
            if (appointment.Type == AppointmentType.Todo)
            {
                fromDate = fromDate.Date;
                toDate = toDate.Date;
            }
            if (appointment.StartDateTime >= fromDate && appointment.StartDateTime <= toDate)
            {
                return true;
            }
            if (fromDate >= appointment.NotificationDate && fromDate <= appointment.OrganizerDate)
            {
                return true;
            }
            return toDate >= appointment.NotificationDate && toDate <= appointment.OrganizerDate;
        }

        /// <summary>
        /// When the change is not local, resource links and costs are deleted before the
        /// appointment row. Local deletes leave dependants to the base path.
        /// </summary>
        public override int Delete(SQLiteConnection connection, Appointment entity, bool localChanges = true)
        {
            if (!localChanges)
            {
                DeleteDependantEntities(connection, entity);
            }
            return base.Delete(connection, entity, localChanges);
        }

        /// <summary>
        /// A non-local full delete also clears the entire resource-link, cost, judicial-data and
        /// folder tables before the appointments.
        /// </summary>
        public override void DeleteAll(SQLiteConnection connection, bool localChanges = true)
        {
            if (!localChanges)
            {
                RepoManager.ResourceAppointmentRepo.DeleteAll(connection, localChanges);
                RepoManager.AppointmentCostRepo.DeleteAll(connection, localChanges);
                RepoManager.JudicialDataRepo.DeleteAll(connection, localChanges);
                RepoManager.FolderRepo.DeleteAll(connection, localChanges);
            }
            base.DeleteAll(connection, localChanges);
        }

        /// <summary>
        /// Collects links, costs and appointments to remove for the given resources, then deletes
        /// them together at the end with localChanges false.
        /// </summary>
        public void DeleteAllAppointmentsForResource(SQLiteConnection connection, List<int> resourceIds, Resource loggedResource)
        {
            var allAppointment = RepoManager.AppointmentRepo.GetAll(connection, false);
            var resourceAppointment = RepoManager.ResourceAppointmentRepo.GetAll(connection, false);
            var allAppointmentCosts = RepoManager.AppointmentCostRepo.Where(connection, ac => ac.ResourceId != loggedResource.ServerId, true);
            var appsToDelete = new List<Appointment>();
            var raToDelete = new List<ResourceAppointment>();
            var costsToDelete = new List<AppointmentCost>();

            var deletedResourceAppointment = new List<ResourceAppointment>();
            var deletedCosts = new List<AppointmentCost>();

            foreach (var resourceId in resourceIds)
            {
                //Si el responsable es el usuario logueado no se elimina el appointment en ningun caso
                if (loggedResource != null && resourceId == loggedResource.ServerId)
                {
                    continue;
                }

                foreach (var appointment in allAppointment)
                {
                    deletedResourceAppointment = resourceAppointment.Where(ra => ra.AppointmentId == appointment.Id).ToList();
                    // An appointment is marked only when its single link points at this resource.
                    // Appointments shared with other resources are kept.
                    if (deletedResourceAppointment.Count == 1 && deletedResourceAppointment.First().ResourceId == resourceId)
                    {
                        raToDelete.Add(deletedResourceAppointment.First());
                        appsToDelete.Add(appointment);
                    }

                    deletedCosts = allAppointmentCosts.Where(ac => ac.AppointmentId == appointment.Id).ToList();
                    if (!deletedCosts.IsNullOrEmpty())
                    {
                        costsToDelete.AddRange(deletedCosts);
                    }
                }
            }
            // Links and costs are removed before the appointments that they reference.
            RepoManager.ResourceAppointmentRepo.Delete(connection, raToDelete, false);
            RepoManager.AppointmentCostRepo.Delete(connection, costsToDelete, false);
            RepoManager.AppointmentRepo.Delete(connection, appsToDelete, false);
        }

        protected override List<KeyValuePair<string, string>> ConfigureParameters(Appointment entity, string action)
        {
            var parameters = base.ConfigureParameters(entity, action);
            // Sends the last appointment sync date in the sortable "s" pattern,
            // yyyy-MM-ddTHH:mm:ss.
            parameters.Add(new KeyValuePair<string, string>("lastSyncDate", AppSettings.Instance.AppointmentSyncDate.ToString("s")));
            return parameters;
        }

        protected override async Task PrepareEntityForInstantSyncAsync(Appointment entity)
        {
            // Children are read with localChanges false before sending. Only pending costs are
            // sent along.
            entity.ResourceAppointments = await RepoManager.ResourceAppointmentRepo.WhereAsync(ra => ra.AppointmentId == entity.Id, false);
            entity.Costs = await RepoManager.AppointmentCostRepo.WhereAsync(ac => ac.AppointmentId == entity.Id, false);

            //Costs that are already synced are removed
            if (!entity.Costs.IsNullOrEmpty())
            {
                entity.Costs.RemoveAll(ac => ac.State == SyncState.Synced);
            }
        }

        /// <summary>
        /// Copies the server id and modified date onto the local row. It then replaces the local
        /// links and costs with the synced ones and writes the row last with Update.
        /// </summary>
        protected override void RefreshLocalEntityAfterInstantSync(SQLiteConnection connection, Appointment localEntity, Appointment syncedEntity, bool localChanges = true)
        {
            localEntity.ServerId = syncedEntity.ServerId;
            localEntity.ModifiedDate = syncedEntity.ModifiedDate;

            var localResourceAps = RepoManager.ResourceAppointmentRepo.Where(connection, ra => ra.AppointmentId == localEntity.Id, false);
            if (!localResourceAps.IsNullOrEmpty())
            {
                RepoManager.ResourceAppointmentRepo.Delete(connection, localResourceAps, false);
            }
            foreach (var resourceAppointment in syncedEntity.ResourceAppointments)
            {
                // Synced children are re-pointed at the local Id, because every lookup here joins
                // children on the local appointment Id.
                resourceAppointment.AppointmentId = localEntity.Id;
            }
            RepoManager.ResourceAppointmentRepo.Add(connection, syncedEntity.ResourceAppointments, false);

            var localAppointmentCosts = RepoManager.AppointmentCostRepo.Where(connection, ac => ac.AppointmentId == localEntity.Id, false);
            if (!localAppointmentCosts.IsNullOrEmpty())
            {
                RepoManager.AppointmentCostRepo.Delete(connection, localAppointmentCosts, false);
            }

            if (!syncedEntity.Costs.IsNullOrEmpty())
            {
                foreach (var appointmentCost in syncedEntity.Costs)
                {
                    appointmentCost.AppointmentId = localEntity.Id;
                }
                RepoManager.AppointmentCostRepo.Add(connection, syncedEntity.Costs, false);
            }

            Update(connection, localEntity, localChanges);
        }

        /// <summary>
        /// Performs the same child cleanup as a non-local Delete.
        /// </summary>
        protected override void DeleteRelatedEntities(SQLiteConnection connection, Appointment entity)
        {
            DeleteDependantEntities(connection, entity);
        }

        private static void DeleteDependantEntities(SQLiteConnection connection, Appointment entity)
        {
            // Both queries filter on the local appointment Id.
            var resourcesQuery = connection.Table<ResourceAppointment>().Where(ra => ra.AppointmentId == entity.Id);
            RepoManager.ResourceAppointmentRepo.Delete(connection, resourcesQuery, false);

            var costsQuery = connection.Table<AppointmentCost>().Where(ac => ac.AppointmentId == entity.Id);
            RepoManager.AppointmentCostRepo.Delete(connection, costsQuery, false);
        }

        /// <summary>
        /// Removes every appointment that has no resource-link row, in one raw SQL statement. It
        /// does not call Delete, so costs of the removed appointments are left in place.
        /// </summary>
        public void DeleteUnlinkedAppointments(SQLiteConnection connection)
        {
            var innerQuery = "SELECT appointment.Id FROM appointment LEFT JOIN resourceAppointment on appointment.Id == resourceAppointment.AppointmentId WHERE resourceAppointment.AppointmentId IS NULL";
            var query = "DELETE FROM Appointment WHERE Id IN (" + innerQuery + ")";
            connection.Execute(query);
        }

        public int[] ReferencedFolderIds(SQLiteConnection connection)
        {
            // Only FolderId is filled on the returned objects. Zero and negative ids are excluded.
            return connection.Query<Appointment>("SELECT DISTINCT FolderId FROM Appointment WHERE FolderId > 0").ToList().Select(a => a.FolderId).ToArray();
        }

        public async Task<List<Appointment>> GetTodayAppointmentsToReportAsync()
        {
            // Takes everything before the start of tomorrow, so overdue unfinished appointments are
            // reported together with today's.
            var maxDate = DateTime.Today.Date.AddDays(1);
            // Only appointments linked to a folder and not yet done are reported. An empty result
            // returns null.
            var appointmentsToReport = await WhereAsync(app => app.OrganizerDate < maxDate && app.FolderId > 0 && !app.Done);

            if (appointmentsToReport.IsNullOrEmpty())
            {
                return null;
            }

            var referencedCasesId = appointmentsToReport.Select(app => app.FolderId).Distinct();
            var appointmentsCases = await RepoManager.FolderRepo.WhereAsync(c => referencedCasesId.Contains(c.ServerId));
            foreach (var appointment in appointmentsToReport)
            {
                // Folder stays null when its ServerId is not stored. SingleOrDefault throws if two
                // folders share a ServerId.
                appointment.Folder = appointmentsCases.SingleOrDefault(c => c.ServerId == appointment.FolderId);
            }
            return appointmentsToReport;
        }

        /// <summary>
        /// Costs match on exact DateTime equality, time included. Returns null when no cost has
        /// that date.
        /// </summary>
        public async Task<List<Appointment>> GetAppointmentWithCostsByDate(DateTime filterDate)
        {
            var costsByDate = await RepoManager.AppointmentCostRepo.WhereAsync(ac => ac.Date == filterDate);

            if (costsByDate.Count == 0)
            {
                return null;
            }

            var appointmentIds = costsByDate.Select(ac => ac.AppointmentId).Distinct();
            var appointmentsWithCosts = await WhereAsync(app => appointmentIds.Contains(app.Id));

            var casesIds = appointmentsWithCosts.Select(app => app.FolderId).Distinct();
            var appointmentsCases = await RepoManager.FolderRepo.WhereAsync(c => casesIds.Contains(c.ServerId));

            foreach (var appointment in appointmentsWithCosts)
            {
                // Each appointment gets only the costs of the filtered date, not all of its costs.
                appointment.Costs = costsByDate.Where(ac => ac.AppointmentId == appointment.Id).ToList();
                appointment.Folder = appointmentsCases.SingleOrDefault(c => c.ServerId == appointment.FolderId);
            }
            return appointmentsWithCosts;
        }
    }
}
