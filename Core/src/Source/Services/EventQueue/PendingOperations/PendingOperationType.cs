namespace Core.Source.Services.EventQueue.PendingOperations
{
    /// <summary>
    /// Stored as integers.
    /// </summary>
    public enum PendingOperationType
    {
        MarkAppointmentAsDone = 1
    }
}
