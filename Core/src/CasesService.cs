/*
 * Holds the selected case and the paged case list, and reads the filter through from that list.
 * Initialize must run before InitializeFiltersAsync or ResetCases, because both use
 * CasesPagedEnumerable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Repository;
using Domain;
using Core.Utils;

namespace Core
{
    public class CasesService
    {
        public Domain.Folder Case { get; private set;}
        public CasesPagedEnumerable CasesPagedEnumerable { get; private set; }
        /// <summary>
        /// Null until Initialize creates the paged list.
        /// </summary>
        public CasesFilter CasesFilter => CasesPagedEnumerable?.CasesFilter;

        public void Initialize()
        {
            Case = null;
            CasesPagedEnumerable = new CasesPagedEnumerable();
        }

        public async Task InitializeFiltersAsync()
        {
            CasesFilter.AvailableResources = new List<KeyValuePair<Resource, bool>>();
            var resources = await RepoManager.ResourceRepo.GetAllAsync(true);
            foreach (var resource in resources)
            {
                // Every resource starts selected, so ResourcesIds initially lists all of them.
                this.CasesFilter.AvailableResources.Add(new KeyValuePair<Resource, bool>(resource, true));                
            }
             
        }

        public void ResetCases()
        {                
            // Switches the list to online paging with the current filter and restarts it from page
            // 0.
            CasesPagedEnumerable.ApplyCasesFilters();
        }

        public void SetCurrentCase(Domain.Folder selectedCase)
        {
            Case = selectedCase; 
        }
    }
}
