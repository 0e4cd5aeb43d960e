using System.Threading.Tasks;

using Domain;

namespace Core.Repository
{
    /// <summary>
    /// Sends a single local change to the server at once; each member reports whether the server
    /// took it.
    /// </summary>
    public interface IInstantSyncRepository<TEntity, TEntityDto> where TEntity : class, ISyncEntity, new()
    {
        Task<bool> InstantAddAsync(TEntity entity);
        Task<bool> InstantUpdateAsync(TEntity entity);
        Task<bool> InstantDeleteAsync(TEntity entity);
    }
}
