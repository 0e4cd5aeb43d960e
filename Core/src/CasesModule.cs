/*
 * Fetches one page of the case list from the server, filtered by a JSON-serialized CasesFilter,
 * and maps each returned FolderDto to a Folder.
 */
using AutoMapper;
using Core.SAL;
using Core.SAL.DTO;
using Domain;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Core
{
    public class CasesModule : BaseModule
    {
        protected override string ModulePath
        {
            get { return "cases"; }
        }

        public async Task<IEnumerable<Folder>> GetPage(int requestedPage, CasesFilter casesFilter)
        {
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters("all");

            parameters.Add(new KeyValuePair<string, string>("page", requestedPage.ToString()));
            parameters.Add(new KeyValuePair<string, string>("casesfilter", JsonConvert.SerializeObject(casesFilter)));

            var pagedDtoCases = await ServiceUtils.PostAsync<PagedListDto<FolderDto>>(CoreContext.Current.CompleteServerUrl, parameters);
            // Only the page's Values are returned, and mapping is deferred until the caller
            // enumerates them.
            return pagedDtoCases.Values.Select(caseDto => Mapper.Map<FolderDto, Folder>(caseDto));
        }
    }
}
