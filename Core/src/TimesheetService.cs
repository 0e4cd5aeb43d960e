/*
 * Holds one day's timesheet: the appointments with costs for FilterDate and the costs of one
 * chosen appointment. Initialize must run first to create the lists. SetupAppointmentIdAndDate
 * then sets the keys that LoadAppointmentCostsAsync queries by.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Utils;
using Domain;

namespace Core
{
	public class TimesheetService
	{
		public DateTime FilterDate { get; private set; }
		public List<Appointment> Appointments { get; private set; }
		public int AppointmentId { get; private set; }
		public List<AppointmentCost> AppointmentCosts { get; private set; }

		public void Initialize()
		{
			FilterDate = DateTime.Today;
			Appointments = new List<Appointment>();
			AppointmentCosts = new List<AppointmentCost>();
		}

		public void SetupAppointmentIdAndDate(int appointmentId, DateTime date)
		{
			FilterDate = date;
			AppointmentId = appointmentId;
		}

		public async Task LoadByDateAsync(DateTime filterDate)
		{
			FilterDate = filterDate;
			// The list is cleared before the query, so a null result leaves it empty.
			Appointments.Clear();
			var appointments = await Core.Repository.RepoManager.AppointmentRepo.GetAppointmentWithCostsByDate(filterDate);
			if (appointments != null)
			{
				Appointments.AddRange(appointments);
			}
		}

		public decimal GetTotalWorkedHours()
		{
			if (CollectionsUtils.IsNullOrEmpty(Appointments))
			{
				return 0;
			}

			decimal totalHoursPerDay = 0;
			// Sums TotalWorkedHours; for example, appointments of 1.5 and 2.25 hours give 3.75.
			Appointments.ForEach(app => totalHoursPerDay += app.TotalWorkedHours);
			return totalHoursPerDay;
		}
		public async Task LoadAppointmentCostsAsync()
		{
			AppointmentCosts.Clear();
			// Date is compared with ==, so FilterDate must match stored dates including their time
			// part. AppointmentId is 0 until it is set up.
			var acList = await Core.Repository.RepoManager.AppointmentCostRepo.WhereAsync(ac => ac.AppointmentId == AppointmentId
			                                                               && ac.Date == FilterDate, true);
			if (acList != null)
			{
				AppointmentCosts.AddRange(acList);
			}
		}
	}
}
