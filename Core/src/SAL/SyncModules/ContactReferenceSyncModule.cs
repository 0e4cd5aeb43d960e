using System.Linq;
using System.Threading.Tasks;
using Core.Repository;
using Domain;
using SQLite;
using System.Collections.Generic;

namespace Core.SAL.SyncModules
{
    /// <summary>
    /// Second pass after contact sync: turns server contact ids left in Pending rows into
    /// local ids and marks the rows Synced.
    /// </summary>
    public class ContactReferenceSyncModule
    {
        /// <summary>
        /// Dictionary with server and local IDs to avoid querying the database everytime.
        /// **VERY IMPORTANT**: Release this dictionary after usage so that it can every be garbage collected.
        /// </summary>
        private Dictionary<int, int> _idMap = null;

        public Task Sync(SQLiteConnection connection)
        {
            List<Contact> contacts;
            do
            {
                // Each page holds at most 500 pending rows; marking them Synced removes them
                // from the next query, so the loop advances without an offset.
                contacts = RepoManager.ContactRepo.GetPendingContactsPage(connection, 500);
                if (contacts == null || !contacts.Any())
                {
                    break;
                }

                if (_idMap == null)
                {
                    // ToDictionary throws if two contacts share a server id.
                    _idMap = RepoManager.ContactRepo.GetContactsIdMap(connection).ToDictionary(map => map.ServerId, map => map.Id);
                }

                foreach (var contact in contacts)
                {
                    contact.PreferentialContactId = ServerToLocal(contact.PreferentialContactId);
                    contact.State = SyncState.Synced;
                }

                RepoManager.ContactRepo.Update(connection, contacts, false);
            } while (contacts != null && contacts.Count == 500);

            if (contacts != null)
            {
                contacts.Clear();
                contacts = null;
            }

            List<RelatedContact> relatedContacts;
            do
            {
                relatedContacts = RepoManager.RelatedContactRepo.GetPendingRelatedContactsPage(connection, 500);
                if (relatedContacts == null || !relatedContacts.Any())
                {
                    break;
                }

                if (_idMap == null)
                {
                    // The map is built only if the contact pass did not build it already.
                    _idMap = RepoManager.ContactRepo.GetContactsIdMap(connection).ToDictionary(map => map.ServerId, map => map.Id);
                }

                foreach (var relatedContact in relatedContacts)
                {
                    // Only RelatedContactId holds a server id here; ParentId was set to the local
                    // id when the row was stored.
                    relatedContact.RelatedContactId = ServerToLocal(relatedContact.RelatedContactId);
                    relatedContact.State = SyncState.Synced;
                }

                RepoManager.RelatedContactRepo.Update(connection, relatedContacts, false);
            } while (relatedContacts != null && relatedContacts.Count == 500);

            // *Release dictionary
            if (_idMap != null)
            {
                _idMap.Clear();
                _idMap = null;
            }

            return Task.CompletedTask;
        }

        public int ServerToLocal(int serverId)
        {
            int id = 0;

            // An unknown or non-positive server id maps to 0, which clears the reference.
            if (_idMap == null || serverId <= 0 || !_idMap.ContainsKey(serverId))
            {
                return id;
            }

            return _idMap[serverId];
        }
    }
}
