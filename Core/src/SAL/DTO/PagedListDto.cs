/*
 * One page of server results, plus whether another page follows.
 */
using System.Collections.Generic;

namespace Core.SAL.DTO
{
    internal class PagedListDto<T>
    {
        public List<T> Values { get; set; }

        public bool NextPage { get; set; }
    }
}
