/*
 * Keeps the state of one case being viewed: the case, its judicial data, its referents sorted by
 * role, and activities fetched with a filter. InitializeFromCase must run first, since it creates
 * the lists, the filter and the case module that the other methods use. Contact and appointment
 * lookups fall back to the local repository when the module call throws. UpdateCaseAsync restores
 * the note if saving fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Repository;
using Domain;
using Core.Utils;

namespace Core
{
	public class CaseService
    {
		public Domain.Folder Case { get; private set; }
		public JudicialData JudicialData { get; private set; }

		public List<CaseReferent> CaseReferents { get; private set; }
		public List<Appointment> CaseActivities;
        public CaseActivitiesFilter CaseActivitiesFilter { get; private set; }
        private CaseModule _caseModule;

		public bool JudicialDataAvailable
        {
            get
            {
                return AppSettings.Instance.JudicialDataAccess;            
            }
        }

		public void InitializeFromCase(Domain.Folder @case)
		{
			Case = @case;
			CaseReferents = new List<CaseReferent>();
			CaseActivities = new List<Appointment>();
		    CaseActivitiesFilter = new CaseActivitiesFilter();
			_caseModule = Injector.Resolve<CaseModule>();
		}

		public async Task FillCaseDetailsAsync()
		{
			// Replaces the held case with the server's detailed copy, so changes made to the
			// earlier object are not carried over.
			Case = await _caseModule.GetCaseDetailsAsync(Case.ServerId);
			JudicialData = Case.JudicialData;
			CaseReferents.Clear();
			CaseReferents.AddRange(Case.Referents.OrderBy(cr => cr.Role).ToList());
		}

        public async Task<Contact> GetContactFromReferentAsync(CaseReferent referent)
		{
			try
			{
				return await _caseModule.GetReferencedContactAsync(referent);
			}
			catch (Exception)
			{
				// Any exception from the module leads to this local lookup by server id, not only
				// connection errors.
				return await RepoManager.ContactRepo.FindAsync(c => c.ServerId == referent.ContactServerId, true);
			}
		}

        public async Task<Appointment> GetAppointmentAsync(Appointment appointment)
		{
			try
			{
				return await _caseModule.GetAppointmentAsync(appointment.ServerId);
			}
			catch (Exception)
			{
				return await RepoManager.AppointmentRepo.FindAsync(c => c.ServerId == appointment.ServerId, true);
			}
		}

        public async Task<List<Pair<string, string>>> GetAvailableActivitiesCategoriesAsync()
        {
            var availableCategoriesCodes = await _caseModule.GetCaseActivitiesCategoriesAsync(Case.ServerId);

            // Null means no codes came back. An empty list is returned instead when codes exist
            // but none of them match the system table.
            if (availableCategoriesCodes == null || availableCategoriesCodes.Count == 0) {
                return null;
            }

            var categories = new List<Pair<string, string>>();
            // ToDictionary throws if two system-table entries share an acronym.
            var allCategories = (await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.Category)).ToDictionary(v => v.Acronym, v => v.Description);

            foreach (var availableCategoryCode in availableCategoriesCodes)
            {
                // Codes missing from the table are skipped. For example, codes A and B with only A
                // in the table yield one pair: A with its description.
                if (allCategories.ContainsKey(availableCategoryCode)) {
                    categories.Add(new Pair<string, string>{
                        First = availableCategoryCode, 
                        Second = allCategories[availableCategoryCode]
                    });
                }
            }

            return categories;
        }

        public async Task ApplyActivitiesFilters()
		{       
            var filteredActivities = await _caseModule.GetCaseActivitiesAsync(Case.ServerId, CaseActivitiesFilter);

            // The list is cleared even when the module returns null, so no old activities remain.
            CaseActivities.Clear();

            if (filteredActivities != null) {
                CaseActivities.AddRange(filteredActivities);
            }
        }

        public bool ActivitiesFilterIsValid()
        {
            // Equal dates count as valid, which allows a single-day range.
            return CaseActivitiesFilter.FromDate <= CaseActivitiesFilter.ToDate;
        }

		public async Task UpdateCaseAsync(Domain.Folder @case, string note)
		{
		    string oldNote = @case.Note;
			try
			{
				// The note is set before the call so the module sends the new value. On failure it
				// is restored, so the in-memory case is left unchanged, and the original exception
				// is rethrown.
				@case.Note = note;
				await _caseModule.UpdateAsync(@case);	
			}
			catch (Exception)
			{
				@case.Note = oldNote;
				throw;
			}
		}
    }
}
