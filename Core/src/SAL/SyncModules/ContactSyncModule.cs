/*
 * Syncs contacts through the AbstractSyncModule hooks and stores what the server sends as Pending,
 * so ContactReferenceSyncModule can later turn server contact ids into local ones. On the first
 * call, AddCustomParams collects local rows that are not Synced and rewrites their contact
 * references from local to server ids through the shared _idMap. It then sends them as JSON lists
 * of new, modified and deleted contacts. Incoming contacts, addresses and related contacts are
 * matched to local rows by ServerId; contacts with no local match go through AddNewEntities.
 * _idMap is loaded lazily and released after the upload loop and in PostSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Core.Repository;
using Core.Repository.CustomRepository;
using Core.SAL.DTO;
using Domain;
using Newtonsoft.Json;
using SQLite;

namespace Core.SAL.SyncModules
{
    /// <summary>
    /// Syncs contacts with their addresses and related contacts; server changes are stored as
    /// Pending so contact ids can be remapped in a later pass.
    /// </summary>
    internal class ContactSyncModule : AbstractSyncModule<ContactDto, Contact>
    {
        /// <summary>
        /// Local id and server id pairs, loaded only inside the upload loop of AddCustomParams;
        /// while it is null, LocalToServerId and ServerToLocal return 0.
        /// </summary>
        private List<ContactIdMap> _idMap;

        protected override string Action { get { return "users"; } }

        protected override DateTime ModuleLastSyncDate(AppSettings settings)
        {
            //if is an incomplete sincronization
            var valError = CoreContext.Current.Registry.Read(AppSettings.SettingsFlagKey, AppSettingsValidationError.None);
            if(valError == AppSettingsValidationError.ContactsSyncRequired || valError == AppSettingsValidationError.CompleteSyncRequired)
                return DateTime.MinValue;
            return settings.ContactSyncDate;
        }

        protected override Task DeleteExistingEntities(SQLiteConnection connection)
        {
            // Clears contacts, addresses and related contacts together, so no child row is left
            // pointing at a removed contact.
            RepoManager.ContactRepo.DeleteAll(connection, true);
            RepoManager.AddressRepo.DeleteAll(connection, true);
            RepoManager.RelatedContactRepo.DeleteAll(connection, true);
            return Task.CompletedTask;
        }

        protected override async Task AddCustomParams(SQLiteConnection connection, List<KeyValuePair<string, string>> parameters, bool firstTime, AppSettings settings)
        {
            // Local changes are uploaded only on the first call.
            if (firstTime)
            {
                // Pending rows also pass this filter, but they match no case in the switch below,
                // so they are mapped but not sent.
                var pendingEntities = RepoManager.ContactRepo.Where(connection, c => c.State != SyncState.Synced, false);

                var contactsToAdd = new List<ContactDto>();
                var contactsToUpdate = new List<ContactDto>();
                var contactsToDelete = new List<ContactDto>();

                // The id map is read from the database only when at least one unsynced contact
                // exists.
                foreach (var pendingContact in pendingEntities)
                {
                    // Lazy init idMap
                    if (_idMap == null)
                        _idMap = RepoManager.ContactRepo.GetContactsIdMap(connection);
                    
                    // The filled contact provides the RelatedContacts that are rewritten below.
                    var fullContact = await RepoManager.ContactRepo.FillContactInfos(pendingContact, false, false);

                    // A contact marked Created that already has a server id is skipped rather than
                    // sent again as new.
                    if (fullContact.State == SyncState.Created && fullContact.ServerId != 0)
                        continue;

                    // Local ids are replaced with server ids before mapping, because the server
                    // does not know local ids. An id with no mapped positive server id becomes 0.
                    foreach (var relatedContact in fullContact.RelatedContacts)
                    {
                        relatedContact.ParentId = LocalToServerId(relatedContact.ParentId);
                        relatedContact.RelatedContactId = LocalToServerId(relatedContact.RelatedContactId);
                    }
                    fullContact.PreferentialContactId = LocalToServerId(fullContact.PreferentialContactId);

                    var contactDto = Mapper.Map<Contact, ContactDto>(fullContact);

                    // The list is chosen by the state of the row as loaded, not by the filled
                    // copy.
                    switch (pendingContact.State)
                    {
                        case SyncState.Created:
                            contactsToAdd.Add(contactDto);
                            break;
                        case SyncState.Modified:
                            contactsToUpdate.Add(contactDto);
                            break;
                        case SyncState.Deleted:
                            contactsToDelete.Add(contactDto);
                            break;
                    }
                }
                // The map is released as soon as the upload lists are built.
                if (_idMap != null)
                {
                    _idMap.Clear();
                    _idMap = null;
                }

                // All three parameters are always added; an empty list serializes as "[]".
                parameters.Add(new KeyValuePair<string, string>("newValues", JsonConvert.SerializeObject(contactsToAdd)));
                parameters.Add(new KeyValuePair<string, string>("modifiedValues", JsonConvert.SerializeObject(contactsToUpdate)));
                parameters.Add(new KeyValuePair<string, string>("deletedValues", JsonConvert.SerializeObject(contactsToDelete)));

                // With NoContacts, local contacts are deleted after their pending changes have
                // been serialized for upload.
                if (AppSettings.Instance.ContactSyncType == ContactSyncType.NoContacts)
                {
                    RepoManager.ContactRepo.DeleteAll(connection, false);
                }
            }

            if (AppSettings.Instance.InitialSyncDate != DateTime.MinValue)
            {
                // The "s" format writes the date as yyyy-MM-ddTHH:mm:ss.
                parameters.Add(new KeyValuePair<string, string>("fromSyncDate", AppSettings.Instance.InitialSyncDate.ToString("s")));
            }
            // The sync type is sent as its integer enum value; searchKeys is added only for
            // Native.
            parameters.Add(new KeyValuePair<string, string>("syncType", ((int)settings.ContactSyncType).ToString()));
            if (settings.ContactSyncType == ContactSyncType.Native)
            {
                parameters.Add(new KeyValuePair<string, string>("searchKeys", settings.ContactIndexKeys));
            }
        }

        protected override async Task AddNewEntities(SQLiteConnection connection, List<Contact> newEntities)
        {
            // Contacts with a null or empty LastName are dropped and never stored.
            newEntities = newEntities.Where(c => !String.IsNullOrEmpty(c.LastName)).ToList();

            // Incoming contacts whose ServerId already exists locally are updated instead of
            // inserted and then removed from the insert list. If none remain, the method returns.
            var existingContacts = RepoManager.ContactRepo.GetExistingContacts(connection, newEntities);
            if (existingContacts != null && existingContacts.Any())
            {
                var existingIds = existingContacts.Select(c => c.ServerId);
                var contactToUpdate = newEntities.Where(c => existingIds.Contains(c.ServerId)).ToList();
                await UpdateExistingEntities(connection, contactToUpdate);

                newEntities.RemoveAll(c => existingIds.Contains(c.ServerId));
                if (!newEntities.Any())
                {
                    return;
                }
            }
            
            foreach (var contact in newEntities)
            {
                // Pending keeps PreferentialContactId as a server id until
                // ContactReferenceSyncModule converts it and marks the row Synced.
                contact.State = SyncState.Pending;
            }

            // The loop below reads contact.Id as the parent key of addresses and related contacts,
            // so contacts are added first.
            RepoManager.ContactRepo.Add(connection, newEntities, false);

            var addresses = new List<Address>();
            var relatedContacts = new List<RelatedContact>();

            foreach (var contact in newEntities)
            {
                foreach(var a in contact.Addresses)
                {
                    a.ContactId = contact.Id;
                }
                foreach (var rc in contact.RelatedContacts)
                {
                    rc.ParentId = contact.Id;
                    // RelatedContactId still holds a server id here; ContactReferenceSyncModule
                    // converts it and clears Pending.
                    rc.State = SyncState.Pending;
                }

                addresses.AddRange(contact.Addresses);
                relatedContacts.AddRange(contact.RelatedContacts);
            }

            // Child rows are inserted in one batch per table after every parent key has been set.
            RepoManager.AddressRepo.Add(connection, addresses, false);
            RepoManager.RelatedContactRepo.Add(connection, relatedContacts, false);
        }

        /// <summary>
        /// Reconciles each incoming contact with the local row that has the same ServerId.
        /// Addresses and related contacts are matched by ServerId: a match is updated, an unmatched
        /// incoming row is added, and a local row missing from the incoming list is deleted. A null
        /// or empty incoming list deletes every local child. Contacts with no local row are handed
        /// to AddNewEntities.
        /// </summary>
        protected override async Task UpdateExistingEntities(SQLiteConnection connection, List<Contact> modifiedEntities)
        {
            Contact localContact = null;
            Address localAddress = null;
            RelatedContact localRc = null;
            List<Address> localAddresses = null;
            List<RelatedContact> localRelatedContacts = null;

            var contactsToUpdate = new List<Contact>();
            var addressesToAdd = new List<Address>();
            var addressesToUpdate = new List<Address>();
            var addressesToDelete = new List<Address>();
            var relatedContactsToDelete = new List<RelatedContact>();
            var relatedContactsToUpdate = new List<RelatedContact>();
            var relatedContactsToAdd = new List<RelatedContact>();
            var newContacts = new List<Contact>();

            foreach (var modifiedContact in modifiedEntities)
            {
                localContact = RepoManager.ContactRepo.Find(connection, c => c.ServerId == modifiedContact.ServerId, true);

                if (localContact != null)
                {
                    localAddresses = RepoManager.AddressRepo.FindContactAddresses(connection, localContact, false);

                    if (modifiedContact.Addresses == null || modifiedContact.Addresses.Count == 0)
                    {
                        addressesToDelete.AddRange(localAddresses);
                    }
                    else
                    {
                        foreach (var modifiedAddress in modifiedContact.Addresses)
                        {
                            // SingleOrDefault throws if two local addresses of this contact share
                            // a ServerId.
                            localAddress = localAddresses.SingleOrDefault(a => a.ServerId == modifiedAddress.ServerId);

                            if (localAddress != null)
                            {
                                addressesToUpdate.Add(Address.Clone(modifiedAddress, localAddress, false));
                            }
                            else
                            {
                                // A new address is attached to the local contact id, not the
                                // server id.
                                modifiedAddress.ContactId = localContact.Id;
                                addressesToAdd.Add(modifiedAddress);
                            }
                        }

                        // Example: local addresses with ServerIds {5, 7} and incoming {5, 9} give
                        // 5 updated, 9 added and 7 deleted.
                        var allIds = modifiedContact.Addresses.Select(a => a.ServerId).ToList();
                        addressesToDelete.AddRange(localAddresses.Where(a => !allIds.Contains(a.ServerId)).ToList());
                    }

                    localRelatedContacts = RepoManager.RelatedContactRepo.Where(connection, rc => rc.ParentId == localContact.Id, false);

                    if (modifiedContact.RelatedContacts == null || modifiedContact.RelatedContacts.Count == 0)
                    {
                        relatedContactsToDelete.AddRange(localRelatedContacts);
                    }
                    else
                    {
                        foreach (var modifiedRelatedContact in modifiedContact.RelatedContacts)
                        {
                            // ParentId is set before the lookup so that added links also point at
                            // the local parent.
                            modifiedRelatedContact.ParentId = localContact.Id;
                            modifiedRelatedContact.State = SyncState.Pending;
                            // For an existing link Description and the server's RelatedContactId are
                            // copied, so the pending row is converted like a new one; other fields of
                            // the local row are kept.
                            localRc = localRelatedContacts.SingleOrDefault(rc => rc.ServerId == modifiedRelatedContact.ServerId);

                            if (localRc != null)
                            {
                                localRc.Description = modifiedRelatedContact.Description;
                                localRc.RelatedContactId = modifiedRelatedContact.RelatedContactId;
                                localRc.State = SyncState.Pending;
                                relatedContactsToUpdate.Add(localRc);
                            }
                            else
                            {
                                relatedContactsToAdd.Add(modifiedRelatedContact);
                            }
                        }
                        var allIds = modifiedContact.RelatedContacts.Select(a => a.ServerId).ToList();
                        relatedContactsToDelete.AddRange(localRelatedContacts.Where(a => !allIds.Contains(a.ServerId)).ToList());
                    }
                    // The contact goes back to Pending so the reference pass remaps it again.
                    localContact.State = SyncState.Pending;
                    contactsToUpdate.Add(Contact.Clone(modifiedContact, localContact, false));
                }
                else
                {
                    newContacts.Add(modifiedContact);
                }
            }
            // New contacts are written first, then contact updates, then the address and
            // related-contact changes gathered above.
            await AddNewEntities(connection, newContacts);
            RepoManager.ContactRepo.Update(connection, contactsToUpdate, false);
            RepoManager.AddressRepo.Add(connection, addressesToAdd, false);
            RepoManager.AddressRepo.Update(connection, addressesToUpdate, false);
            RepoManager.AddressRepo.Delete(connection, addressesToDelete, false);
            RepoManager.RelatedContactRepo.Update(connection, relatedContactsToUpdate, false);
            RepoManager.RelatedContactRepo.Delete(connection, relatedContactsToDelete, false);
            RepoManager.RelatedContactRepo.Add(connection, relatedContactsToAdd, false);
        }

        protected override Task DeleteEntities(SQLiteConnection connection, List<Contact> deletedEntities)
        {
            Contact foundEntity;
            foreach (var contact in deletedEntities)
            {
                // Deletions are matched by ServerId; a server id with no local row is ignored.
                foundEntity = RepoManager.ContactRepo.Find(connection, c => c.ServerId == contact.ServerId, true);
                if (foundEntity != null)
                {
                    RepoManager.ContactRepo.Delete(connection, foundEntity, false);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delete unsynced contacts from db.
        /// To be called after the synchronization was completed.
        /// </summary>
        /// <param name="connection">Db connection</param>
        protected override Task PostSync(SQLiteConnection connection)
        {
            // Contacts still Created after the sync were never accepted by the server and are
            // removed locally.
            var pendingEntities = RepoManager.ContactRepo.Where(connection, a => a.State == SyncState.Created, false);
            if (pendingEntities.Count > 0)
            {
                foreach (var contact in pendingEntities)
                {
                    RepoManager.ContactRepo.Delete(connection, contact, false);
                }
            }
            pendingEntities.Clear();

            // Releases _idMap if it is still held when the sync finishes.
            if (_idMap != null)
            {
                _idMap.Clear();
                _idMap = null;
            }
            return Task.CompletedTask;
        }

        protected override void UpdateSettings(SyncManager.LoginResultDto loginInfo, AppSettings settings)
        {
            // The server's NewSyncDate becomes the start point that ModuleLastSyncDate returns
            // next time, unless the registry flag forces DateTime.MinValue.
            settings.ContactSyncDate = loginInfo.NewSyncDate;
        }
        /// <summary>
        /// Linear search of _idMap. Example: with the entry {Id 12, ServerId 340}, input 12 gives
        /// 340. An id not in the map, a non-positive id or a non-positive server id gives 0. Two
        /// entries with the same Id make SingleOrDefault throw.
        /// </summary>
        public int LocalToServerId(int localId)
        {
            int id = 0;

            if (_idMap == null || localId <= 0)
            {
                return id;
            }

            var contact = _idMap.SingleOrDefault(c => c.Id == localId);
            if (contact == null || contact.ServerId == 0 || contact.ServerId <= 0)
            {
                return id;
            }

            return contact.ServerId;
        }

        /// <summary>
        /// Mirror of LocalToServerId. With the entry {Id 12, ServerId 340}, input 340 gives 12, and
        /// any unmapped or non-positive value gives 0.
        /// </summary>
        public int ServerToLocal(int serverId)
        {
            int id = 0;
            if (_idMap == null || serverId <= 0)
            {
                return id;
            }
            var contact = _idMap.SingleOrDefault(c => c.ServerId == serverId);
            if (contact == null || contact.Id == 0 || contact.Id <= 0)
            {
                return id;
            }
            return contact.Id;
        }

    }
}
