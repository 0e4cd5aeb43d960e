using SQLite;

namespace Core.Source.Services.EventQueue.PendingOperations
{
    /// <summary>
    /// An operation that could not reach the server, kept until a later sync runs it; the queue
    /// runs them in Id order.
    /// </summary>
    public class PendingOperation
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public PendingOperationType Type { get; set; }

        /// <summary>
        /// JSON of the object the operation works on.
        /// </summary>
        public string Payload { get; set; }
    }
}
