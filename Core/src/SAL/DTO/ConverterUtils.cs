/*
 * Maps a sync entity's local state to the numeric code sent in DTO State fields: 0 unchanged, 1
 * created, 2 modified, 3 deleted.
 */
using Domain;

namespace Core.SAL.DTO
{
    static class ConverterUtils
    {
        public static int ConvertState(this ISyncEntity source)
        {
            int state = 0; //unchanged

            switch (source.State)
            {
                case SyncState.Created:
                    state = 1;
                    // A created entity that already has a server id goes out as modified; for
                    // example, Created with ServerId 17 gives 2. Any state not listed gives 0.
                    if (source.ServerId != 0)
                        state = 2;
                break;

                case SyncState.Deleted:
                    state = 3;
                break;

                case SyncState.Modified:
                    state = 2;
                break;
            }

            return state;
        }
    }
}
