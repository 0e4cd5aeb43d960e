namespace Domain
{
    /// <summary>
    /// Entities keyed both locally and on the server.
    /// </summary>
    public interface IServerEntity
    {
        // Local primary key
        int Id { get; set; }
        // Server primary key
        int ServerId { get; set; }
    }
}
