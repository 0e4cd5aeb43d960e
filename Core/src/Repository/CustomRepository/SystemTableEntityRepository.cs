/*
 * Reads system table entries of one type, with tracking on, and turns an acronym into its
 * description. AcronymToDescription returns the acronym unchanged when it is null or blank, or
 * when no entry of that type has that acronym.
 */
using System;
using System.Collections.Generic;
using Domain;
using System.Threading.Tasks;

namespace Core.Repository.CustomRepository
{
    class SystemTableEntityRepository : BaseRepository<SystemTableEntity>, ISystemTableEntityRepository
    {
        public Task<List<SystemTableEntity>> GetAll(SystemTableEntityType type)
        {
            return WhereAsync(sys => sys.Type == type, true);
        }

        public async Task<string> AcronymToDescription(SystemTableEntityType type, string acronym)
        {
            string description = acronym;

            if (string.IsNullOrWhiteSpace(acronym))
                return description;
            
            SystemTableEntity entity = await FindAsync(sys => sys.Type == type && sys.Acronym == acronym, true);
            if (entity != null)
                description = entity.Description;
            
            return description;
        }
    }
}
