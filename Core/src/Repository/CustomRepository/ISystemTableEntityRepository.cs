/*
 * Extends the SystemTableEntity repository with lookups keyed by SystemTableEntityType: all
 * entries of one type, and the description for an acronym within a type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Core.Repository;

using Domain;

namespace Core.Repository.CustomRepository
{
    public interface ISystemTableEntityRepository : IRepository<SystemTableEntity>
    {
        Task<List<SystemTableEntity>> GetAll(SystemTableEntityType type);
        Task<string> AcronymToDescription(SystemTableEntityType type, string acronym);
    }
}
