/*
 * Pages through documents on the server and deletes or checks them there, with no local storage.
 * CreateParameter builds every request from the current user's credentials, database id and auth
 * type, and listing requests also carry the JSON of the shared Filter. The paging state lives in
 * the instance. ResetList restarts at page 0 and makes the next GetNextPageAsync clear the
 * caller's list. ResetFilter drops the filter so that it is rebuilt with all resources selected.
 */
using Core.SAL.DTO;
using Core.SAL;
using Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using static Core.SAL.SyncManager;
using System.Threading.Tasks;
using AutoMapper;

namespace Core.Repository.CustomRepository
{
    public class DocumentRepository : IDocumentRepository
    {
        private bool hasNextPage = true;
        public bool HasNextPage { get { return hasNextPage; } }

        private DocumentFilter filter;
        /// <summary>
        /// Created on first access, so after ResetFilter the next read yields a fresh filter whose
        /// AvailableResources is null.
        /// </summary>
        public DocumentFilter Filter
        {
            get
            {
                if (filter == null)
                    filter = new DocumentFilter();

                return filter;
            }
        }

        private bool clearList;
        private int currentPage;

        /// <summary>
        /// The action is sent as "documents/" plus the given name and the auth type as its integer
        /// value; only listing passes the serialized filter.
        /// </summary>
        private List<KeyValuePair<string, string>> CreateParameter(string action, bool addFilter = true)
        {
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("username", CoreContext.Current.CurrentUser.Username),
                new KeyValuePair<string, string>("token", CoreContext.Current.CurrentUser.Password),
                new KeyValuePair<string, string>("databaseId", AppSettings.Instance.DatabaseId),
                new KeyValuePair<string, string>("authType", ((int)AppSettings.Instance.AuthType).ToString()),
                new KeyValuePair<string, string>("action", "documents/" + action)
            };
            if (addFilter)
                parameters.Add(new KeyValuePair<string, string>("documentfilter", JsonConvert.SerializeObject(Filter)));
            return parameters;
        }

        /// <summary>
        /// Marks every local resource as selected, and only runs when the filter has no resource
        /// list yet.
        /// </summary>
        private async Task Initialize()
        {

            if (Filter.AvailableResources == null)
            {
                var resources = await RepoManager.ResourceRepo.GetAllAsync();
                Filter.AvailableResources = new List<KeyValuePair<Resource, bool>>();
                foreach (var resource in resources)
                {
                    Filter.AvailableResources.Add(new KeyValuePair<Resource,bool>(resource, true));
                }
            }
        }

        public void ResetList()
        {
            hasNextPage = true;
            currentPage = 0;
            clearList = true;
        }

        public void ResetFilter()
        {
            filter = null;
        }

        /// <summary>
        /// Fills the caller's list in place. It keeps the items already there unless a reset asked
        /// for clearing, then appends the mapped documents of currentPage. A null response leaves
        /// the list as it stood after the optional clear. A response without values sets
        /// hasNextPage false and throws NoMorePagesException.
        /// </summary>
        public async Task GetNextPageAsync(List<Document> documents)
        {
            if (!hasNextPage)
                return;

            if (Filter.AvailableResources == null)
                await Initialize();

            if (documents == null)
                documents = new List<Document>();
            if (clearList)
                documents.Clear();

            // New items go into a copy first, so the caller's list changes only after a usable
            // response.
            List<Document> tmpDocs = new List<Document>();
            tmpDocs.AddRange(documents);

            var parameters = CreateParameter("all");

            parameters.Add(new KeyValuePair<string, string>("page", currentPage.ToString()));

            DocumentResponseDto response = await ServiceUtils.PostAsync<DocumentResponseDto>(CoreContext.Current.CompleteServerUrl, parameters, 20);
            if (response != null)
            {
                hasNextPage = response.NextPage;
                if (response.Values == null)
                {
                    hasNextPage = false;
                    throw new NoMorePagesException();
                }
                // For example, page 0 answered with NextPage true makes the next call ask for page
                // 1; with NextPage false, later calls return at once until ResetList.
                if (hasNextPage)
                    currentPage++;

                foreach (var d in response.Values)
                {
                    tmpDocs.Add(Mapper.Map<DocumentDto, Document>(d));
                }
                clearList = false;
                documents.Clear();
                documents.AddRange(tmpDocs);
            }
        }

        /// <summary>
        /// Returns false for a null document, a null response, a false result or any exception.
        /// </summary>
        public async Task<bool> DeleteAsync(Document document)
        {
            if (document == null)
                return false;

            bool success = false;

            try
            {
                List<KeyValuePair<string, string>> parameters = CreateParameter("delete", false);
                parameters.Add(new KeyValuePair<string, string>("document", JsonConvert.SerializeObject(Mapper.Map<Document, DocumentDto>(document))));

                RequestResponseDto response = await ServiceUtils.PostAsync<RequestResponseDto>(CoreContext.Current.CompleteServerUrl, parameters, 20);
                success = response?.Result ?? false;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Builds a download URL without the credentials, which go in the DownloadAuthorization
        /// header. Returns an empty string if the document is null or has no name.
        /// </summary>
        public string DownloadPath(Document document)
        {
            string url = string.Empty;

            if (document == null || string.IsNullOrWhiteSpace(document.Name))
                return url;

            // Only databaseId, authType, action and documentid remain in the query string.
            List<KeyValuePair<string, string>> parameters = CreateParameter("download", false);
            parameters.RemoveAll(p => p.Key == "username" || p.Key == "token");
            parameters.Add(new KeyValuePair<string, string>("documentid", document.Id.ToString()));

            return ServiceUtils.ComputeParameterString(CoreContext.Current.CompleteServerUrl, parameters);
        }

        /// <summary>
        /// The Basic Authorization header of a DownloadPath request: the username and the token
        /// (the current user's Password value).
        /// </summary>
        public string DownloadAuthorization()
        {
            var user = CoreContext.Current.CurrentUser;
            // Base64 of "username:password" in UTF-8: user "a" with password "b" gives "Basic
            // YTpi".
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Username + ":" + user.Password));
        }

        public async Task<bool> CanDownloadDocumentAsync(Document document)
        {
            // An Id of zero or less is rejected without a request; any exception or null response
            // counts as not downloadable.
            if (document == null || document.Id <= 0)
                return false;

            List<KeyValuePair<string, string>> parameters = CreateParameter("can-download", false);
            parameters.Add(new KeyValuePair<string, string>("documentid", document.Id.ToString()));
            try
            {
                RequestResponseDto response = await ServiceUtils.PostAsync<RequestResponseDto>(CoreContext.Current.CompleteServerUrl, parameters, 20);
                return response?.Result ?? false;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// Thrown by GetNextPageAsync when a page response has no values.
    /// </summary>
    public class NoMorePagesException : Exception
    {
        public NoMorePagesException(string message = null) : base(message)
        { }
    }
}
