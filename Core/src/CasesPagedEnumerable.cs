/*
 * Pages through cases 50 at a time. It reads from the local folder repository until
 * ApplyCasesFilters switches it to the cases module, which is queried with the current
 * CasesFilter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.SAL;
using Domain;
using Core.Repository;

namespace Core
{
	public class CasesPagedEnumerable : PagedEnumerable<Domain.Folder>
	{
        public CasesFilter CasesFilter { get; private set; }
		public bool OnlineSearch { get; private set; }
        private const int CasesPerPage = 50;
        private CasesModule _casesModule;

        public CasesPagedEnumerable() : base(CasesPerPage)
	    {            
            CasesFilter = new CasesFilter();
	        _casesModule = Injector.Resolve<CasesModule>();
	    }

        public override Task<IEnumerable<Domain.Folder>> RetrievePageAsync(int requestedPage)
		{
			// Only ApplyCasesFilters assigns OnlineSearch, so once filters are applied every later
			// page comes from the module.
			return !OnlineSearch ? GetLocalCasesAsync(requestedPage) : GetOnlineCasesAsync(requestedPage);
		}

        public void ApplyCasesFilters()
        {
            // Reset clears the loaded items and the page counter, so the filtered search starts
            // again at page 0.
            Reset();
            OnlineSearch = true;
        }

        private Task<IEnumerable<Folder>> GetOnlineCasesAsync(int requestedPage)
		{
            return _casesModule.GetPage(requestedPage, CasesFilter);
        }

		private async Task<IEnumerable<Folder>> GetLocalCasesAsync(int requestedPage)
        {
            return await RepoManager.FolderRepo.GetPageAsync(requestedPage, PageSize);
        }
	}
}
