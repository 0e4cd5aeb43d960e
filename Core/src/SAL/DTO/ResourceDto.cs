/*
 * Server shape of a resource. ResourceDtoToResourceConverter copies it into a domain Resource and
 * casts each permission integer to Permission.
 */
namespace Core.SAL.DTO
{
    internal class ResourceDto
    {
        public int Id {get;set;}
        public string Sigla {get;set;}
        public string Nome {get;set;}
        public int ContactsPermissionFlags { get; set; }
        public int AppointmentsPermissionFlags { get; set; }
        public int DocumentsPermissionFlags { get; set; }
    }
}
