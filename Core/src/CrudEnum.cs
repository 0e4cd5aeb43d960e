/*
 * Names three kinds of change: creating, updating and deleting.
 */
namespace Core
{
    public enum CrudEnum
    {
        Create,
        Update,
        Delete
    }
}
