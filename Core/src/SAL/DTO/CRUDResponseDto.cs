/*
 * Generic server reply carrying an id, a modification date and the returned entity.
 */
using System;

namespace Core.SAL.DTO
{
    class CRUDResponseDto<TEntity>
    {
        public int Id { get; set; }
        public DateTime ModifiedDate { get; set; }
        public TEntity Entity { get; set; }
    }
}
