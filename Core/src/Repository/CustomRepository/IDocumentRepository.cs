/*
 * A stateful, paged document source that does not derive from IRepository. It exposes a Filter and
 * a HasNextPage flag, and GetNextPageAsync takes a caller-supplied list instead of returning one.
 */
using Domain;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Repository.CustomRepository
{
    public interface IDocumentRepository
    {
        void ResetList();
        DocumentFilter Filter { get; }
        bool HasNextPage { get; }
        void ResetFilter();
        Task GetNextPageAsync(List<Document> documents);
        Task<bool> DeleteAsync(Document document);
        string DownloadPath(Document document);
        string DownloadAuthorization();
        Task<bool> CanDownloadDocumentAsync(Document document);
    }
}
