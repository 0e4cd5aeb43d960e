/*
 * One page of documents, with NextPage saying whether more pages follow.
 */
using System.Collections.Generic;

namespace Core.SAL.DTO
{
    class DocumentResponseDto
    {
        public List<DocumentDto> Values { get; set; }
        public bool NextPage { get; set; }
    }
}
