using SQLite;
namespace Domain
{
    /// <summary>
    /// Lookup value from the server, grouped by Type.
    /// </summary>
    public class SystemTableEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int ServerId { get; set; }

        public SystemTableEntityType Type { get; set; }

        public string Description { get; set; }

        public string Acronym { get; set; }

        public int Color { get; set; }

        public override string ToString()
        {
            return string.Format("({0})  {1}", this.Acronym, this.Description);
        }
    }

    /// <summary>
    /// Values are the server codes and are not consecutive; they must not be renumbered.
    /// </summary>
    public enum SystemTableEntityType
    {
        // This type of entity is used for appointment categories (inizio udienza, fine udienza, convocato, rinviato a...);
        // for folder categories (penale, civile, amministrativo, giudice di pace, tributario) and
        // for metadata category related to documents (Lettera, Appuntamento, Atto, Verbale, Email Outlook)
        // the system types of categories are ready for search
        Category = 1,
        // This type of entity is used for appointment supports typology (place for resources to work,
        // place where office employees work, appointment reminder)
        Place = 4,
        // This type of entity is used for contact linked categories (Stagista, Pretore, Pretura, Ufficiale Giudiziale, Giudice di Pace)
        LinkedContact = 102,
        // This type of entity is used for addresses list exposed by a contact page (Ufficiale Giudiziario, Pretura, Ordine degli Avvocati, Procura della Repubblica, Telefono)
        Address = 104,
        // This type of entity is used for document categories (corrispondenza diretta a, corrispondenza a lui diretta)
        DocumentCategory = 402,
        // This type of entity is used for document's status (revisione, sospeso, consegnato, da visionare)
        DocumentStatus = 404
    }
}
