/*
 * Extends the Appointment repository with instant-sync support against AppointmentDto. It also
 * adds date-range and month queries, and maintenance calls that run on a SQLite connection the
 * caller supplies.
 */
using Core.SAL.DTO;

using Domain;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SQLite;

namespace Core.Repository.CustomRepository
{
    public interface IAppointmentRepository : IRepository<Appointment>, IInstantSyncRepository<Appointment, AppointmentDto>
    {
        Task<Appointment> FillAppointmentInfo(Appointment appointment, bool localChanges = true);
        Task<List<Appointment>> GetAllListAppointments(DateTime @from, DateTime to, bool includeChildren = true);
        /// <summary>
        /// includePrevNext defaults to false, so the result covers more than the given month only
        /// when a caller passes true.
        /// </summary>
        Task<List<DateTime>> MonthBusyDates(DateTime monthDate, bool includePrevNext = false);

        /// <summary>
        /// Runs on the caller's connection so it can share that connection with the caller's other
        /// work, and it takes the logged-in resource alongside the list of resource ids.
        /// </summary>
        void DeleteAllAppointmentsForResource(SQLiteConnection connection, List<int> resourceIds, Resource loggedResource);

        void DeleteUnlinkedAppointments(SQLiteConnection connection);

        int[] ReferencedFolderIds(SQLiteConnection connection);

        Task<List<Appointment>> GetAppointmentWithCostsByDate(DateTime filterDate);
    }
}
