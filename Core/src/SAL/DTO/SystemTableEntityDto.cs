/*
 * Server row of a system table, mapped to SystemTableEntity by its registered converter.
 */
namespace Core.SAL.DTO
{
    internal class SystemTableEntityDto
    {
        public int Id { get; set; }
        public int TableId { get; set; }
        public string Description { get; set; }
        public string Acronym { get; set; }
        public int Color { get; set; }
    }
}
