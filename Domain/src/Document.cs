using System;
using System.Linq;

namespace Domain
{
    /// <summary>
    /// Not a SQLite table in this model; Contact and Person are plain properties here.
    /// </summary>
    public class Document
    {
        // Identifier, it has no relation with ServerId
        public int Id { get; set; }
        // Protocol
        public string Name { get; set; }
        // The document title
        public string Subject { get; set; }
        // Director responsible person
        public string Owner { get; set; }
        // Document date
        public DateTime Date { get; set; }
        // Status of the document
        public string Status { get; set; }
        // Description of the document
        public string Description { get; set; }
        // Note document
        public string Note { get; set; }
        // Linked Contact id
        public int PersonId { get; set; }
        // Linked Person id
        public int ContactId { get; set; }
        // Folder id
        public int FolderId { get; set; }
        // Revision number of the document
        public int Revision { get; set; }
        // Category of the document
        public string Category { get; set; }
        // Type of the document
        public string Type { get; set; }
        // Indicates if the document is visible from web
        public bool WebVisible { get; set; }
        // Referring Contact
        public Contact Contact { get; set; }
        // Referring Person
        public Contact Person { get; set; }
        // Associated folder description
        public string FolderDescription { get; set; }
        /// <summary>
        /// Ticks go first, but as text, so the order is by string and not by number; documents with
        /// the same date then sort by folder description.
        /// </summary>
        public static Func<Document, string> OrderCriteria
        {
            get { return document => string.Format("{0}-{1}", document.Date.Ticks, document.FolderDescription); }
        }
    }
}
