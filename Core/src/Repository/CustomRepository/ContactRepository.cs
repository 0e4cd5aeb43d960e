/*
 * Stores contacts locally and syncs them with the server, keeping their addresses, related-contact
 * rows and preferential-contact references in step. FillContactInfos loads a contact with its
 * dependants. The instant-sync hooks use it to turn local ids into server ids before sending, then
 * map the server reply back to local ids and replace the dependant rows. Untracked deletes remove
 * dependants and clear references through DeleteDependantEntities. GetAllListContacts reads a
 * light display list with at most one phone number per contact.
 */
using Core.SAL;
using Core.SAL.DTO;
using Domain;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Core.SAL.SyncManager;

namespace Core.Repository.CustomRepository
{
    class ContactRepository : BaseSyncRepository<Contact, ContactDto>, IContactRepository
    {
        /// <summary>
        /// The entity name is "users", while every SQL statement in this class works on the local
        /// Contact table.
        /// </summary>
        protected override string EntityName
        {
            get
            {
                return "users";
            }
        }

        /// <summary>
        /// Reloads the contact by Id with its addresses, related-contact rows, preferential contact
        /// and linked contacts, then returns Contact.Clone of that copy and the passed contact. The
        /// recursive call for the preferential contact passes fillChild false, so recursion stops
        /// after one level, even in a cycle such as A preferring B and B preferring A.
        /// </summary>
        public async Task<Contact> FillContactInfos(Contact contact, bool fillChild = true, bool localChanges = true)
        {
            Contact localContact;
            localContact = await RepoManager.ContactRepo.FindAsync(c => c.Id == contact.Id, localChanges);
            localContact.Addresses = await RepoManager.AddressRepo.FindContactAddressesAsync(localContact, localChanges);
            localContact.RelatedContacts = await RepoManager.RelatedContactRepo.WhereAsync(rel => rel.ParentId == localContact.Id, localChanges);

            // A PreferentialContactId of 0 means no preferential contact; DeleteDependantEntities
            // writes 0 when the referenced contact is deleted.
            if (localContact.PreferentialContactId != 0)
                localContact.PreferentialContact = await RepoManager.ContactRepo.FindAsync(c => c.Id == localContact.PreferentialContactId, localChanges);

            if (localContact.PreferentialContact != null && fillChild)
                await FillContactInfos(localContact.PreferentialContact, false, localChanges);

            localContact.LinkedContacts = await LinkedContacts(localContact, localChanges);
            return Contact.Clone(localContact, contact);
        }

        /// <summary>
        /// Delete an existing entity
        /// </summary>
        /// <param name="entity">Entity to be deleted</param>
        /// <param name="localChanges">True to track the changes</param>
        public override int Delete(SQLiteConnection connection, Contact entity, bool localChanges = true)
        {
            // With tracking off, dependant rows are removed directly before the base delete; with
            // tracking on, only the base delete runs here.
            if (!localChanges)
                DeleteDependantEntities(connection, entity);
            return base.Delete(connection, entity, localChanges);
        }

        /// <summary>
        /// Gets all the entities
        /// </summary>
        /// <param name="localChanges">True to track the changes</param>
        /// <returns>List of all entities</returns>
        public override ICollection<Contact> GetAll(SQLiteConnection connection, bool localChanges = true)
        {
            // The localChanges argument is not passed on: the base read always runs with true, and
            // the rows are sorted by each contact's ToString text.
            return base.GetAll(connection, true).OrderBy(c => c.ToString()).ToList();
        }

        /// <summary>
        /// Builds the list from one SQL query rather than calling FillContactInfos per contact.
        /// Each Contact holds only Id, names, title and company, plus a single phone-only Address
        /// when a matching phone number exists.
        /// </summary>
        public async Task<List<Contact>> GetAllListContacts()
        {
            List<Contact> contacts = new List<Contact>();
            // The subquery keeps preferential addresses of type 1, 2 or 3 with a non-empty phone
            // number, grouped by contactid, so each contact joins to at most one row; SQLite takes
            // the bare phonenumber from one row of the group. The left outer join keeps contacts
            // without a match, with PhoneNumber null.
            List<ContactListElement> contactList = await ReadConnection.QueryAsync<ContactListElement>(
                "select contact.id as ContactId" +
                    ", contact.name as Name" +
                    ", contact.lastname as LastName" +
                    ", contact.title as Title" +
                    ", contact.company as Company" +
                    ", address.phonenumber as PhoneNumber " +
                "from contact left outer join " +
                    "(select contactid, phonenumber, addresstype from address where phonenumber is not null and phonenumber <> '' and addresstype in (1,2,3) and preferential group by contactid) as address " +
                    "on contact.id == address.contactid");
            foreach (ContactListElement contactElement in contactList)
            {
                Contact contact = new Contact()
                {
                    Id = contactElement.ContactId,
                    Name = contactElement.Name,
                    LastName = contactElement.LastName,
                    Title = contactElement.Title,
                    Company = contactElement.Company
                };

                if (!string.IsNullOrWhiteSpace(contactElement.PhoneNumber))
                {
                    Address address = new Address() { PhoneNumber = contactElement.PhoneNumber };
                    contact.Addresses = new List<Address>() { address };
                }
                contacts.Add(contact);
            }

            // Sorting by Contact.OrderCriteria happens in memory, so the query needs no ORDER BY.
            contacts = contacts.OrderBy(Contact.OrderCriteria).ToList();
            return contacts;
        }

        /// <summary>
        /// Delete all entities
        /// </summary>
        /// <param name="localChanges">True to track the changes</param>
        public override void DeleteAll(SQLiteConnection connection, bool localChanges = true)
        {
            // Only untracked deletes clear every address and related-contact row first.
            if (!localChanges)
            {
                RepoManager.AddressRepo.DeleteAll(connection, localChanges);
                RepoManager.RelatedContactRepo.DeleteAll(connection, localChanges);
            }
            base.DeleteAll(connection, localChanges);
        }

        protected override List<KeyValuePair<string, string>> ConfigureParameters(Contact entity, string action)
        {
            List<KeyValuePair<string, string>> parameters = base.ConfigureParameters(entity, action);
            // Each request also carries the last contact sync time in the sortable "s" pattern
            // (yyyy-MM-ddTHH:mm:ss).
            parameters.Add(new KeyValuePair<string, string>("lastSyncDate", AppSettings.Instance.ContactSyncDate.ToString("s")));
            return parameters;
        }

        /// <summary>
        /// Reloads the contact untracked and without recursion, then rewrites local ids as server
        /// ids: the preferential contact id, each related row's target, and each related row's
        /// parent, which becomes the contact's ServerId.
        /// </summary>
        protected override async Task PrepareEntityForInstantSyncAsync(Contact entity)
        {
            entity = await FillContactInfos(entity, false, false);

            entity.PreferentialContactId = await ConvertLocalContactIdAsync(entity.PreferentialContactId);

            if (entity.RelatedContacts != null)
            {
                foreach (RelatedContact relContact in entity.RelatedContacts)
                {
                    relContact.ParentId = entity.ServerId;
                    relContact.RelatedContactId = await ConvertLocalContactIdAsync(relContact.RelatedContactId);
                }
            }
        }

        /// <summary>
        /// Maps the server's copy onto the local row. It keeps the local Id and sync State,
        /// converts the local entity's preferential id and each related row's target through
        /// ConvertServerContactId, and points addresses and related rows at the local Id.
        /// </summary>
        protected override void RefreshLocalEntityAfterInstantSync(SQLiteConnection connection, Contact localEntity, Contact syncedEntity, bool localChanges = true)
        {
            syncedEntity.Id = localEntity.Id;
            syncedEntity.PreferentialContactId = ConvertServerContactId(connection, localEntity.PreferentialContactId);
            if (syncedEntity.Addresses != null)
            {
                foreach (var address in syncedEntity.Addresses)
                    address.ContactId = localEntity.Id;
            }
            if (syncedEntity.RelatedContacts != null)
            {
                foreach(var relContact in syncedEntity.RelatedContacts)
                {
                    relContact.RelatedContactId = ConvertServerContactId(connection, relContact.RelatedContactId);
                    relContact.ParentId = localEntity.Id;
                }
            }

            syncedEntity.State = localEntity.State;
            Update(connection, syncedEntity, localChanges);
            // Old local dependants are deleted before the synced ones are added, both untracked,
            // so the synced set takes the place of the old one.
            RepoManager.AddressRepo.Delete(connection, localEntity.Addresses, false);
            RepoManager.AddressRepo.Add(connection, syncedEntity.Addresses, false);
            RepoManager.RelatedContactRepo.Delete(connection, localEntity.RelatedContacts, false);
            RepoManager.RelatedContactRepo.Add(connection, syncedEntity.RelatedContacts, false);
        }

        protected override void DeleteRelatedEntities(SQLiteConnection connection, Contact entity)
        {
            DeleteDependantEntities(connection, entity);
        }

        /// <summary>
        /// Raw SQL removes the contact's addresses and the related-contact rows pointing at it from
        /// either side. It also resets preferential references to it to 0, so no contact keeps
        /// pointing at a deleted one.
        /// </summary>
        private static void DeleteDependantEntities(SQLiteConnection connection, Contact contact)
        {
            connection.Execute("DELETE FROM Address WHERE ContactId=?", contact.Id);
            connection.Execute("DELETE FROM RelatedContact WHERE ParentId=? OR RelatedContactId=?", contact.Id, contact.Id);
            connection.Execute("UPDATE Contact SET PreferentialContactId=0 WHERE PreferentialContactId=?", contact.Id);
        }

        public List<ContactIdMap> GetContactsIdMap(SQLiteConnection connection) => connection.Query<ContactIdMap>("SELECT Id, ServerId FROM Contact");

        /// <summary>
        /// Returns at most pageSize contacts whose references are still pending, so they can be
        /// resolved in batches.
        /// </summary>
        public List<Contact> GetPendingContactsPage(SQLiteConnection connection, int pageSize)
        {
            return Query(connection, c => c.State == SyncState.Pending, true)
                .Take(pageSize).ToList();
        }

        /// <summary>
        /// A null or empty input is returned as it is. Otherwise the result is the local contacts,
        /// read untracked, whose ServerId matches one in the input.
        /// </summary>
        public IEnumerable<Contact> GetExistingContacts(SQLiteConnection connection, List<Contact> contacts)
        {
            if (contacts == null || !contacts.Any())
                return contacts;
            var contactIds = contacts.Select(c => c.ServerId);

            return Where(connection, c => contactIds.Contains(c.ServerId), false);
        }

        /// <summary>
        /// Pairs each related row's target contact with the row's Description; rows whose target is
        /// not found are skipped, so the result can be shorter than RelatedContacts.
        /// </summary>
        private async Task<List<KeyValuePair<Contact, string>>> LinkedContacts(Contact contact, bool localChanges = true)
        {
            List<KeyValuePair<Contact, string>> contacts = new List<KeyValuePair<Contact, string>>();

            if (contact.RelatedContacts != null)
            {
                foreach (RelatedContact relatedContact in contact.RelatedContacts)
                {
                    Contact realContact = await FindAsync(c => c.Id == relatedContact.RelatedContactId, localChanges);
                    if (realContact != null)
                        contacts.Add(new KeyValuePair<Contact, string>(realContact, relatedContact.Description));
                }
            }

            return contacts;
        }

        /// <summary>
        /// Property names match the column aliases of the GetAllListContacts query.
        /// </summary>
        private class ContactListElement
        {
            public int ContactId { get; set; }
            public string Name { get; set; }
            public string LastName { get; set; }
            public string Title { get; set; }
            public string Company { get; set; }
            public string PhoneNumber { get; set; }
        }
    }

    /// <summary>
    /// Pairs a contact's local Id with its ServerId, as read by GetContactsIdMap.
    /// </summary>
    public class ContactIdMap
    {
        public int Id { get; set; }
        public int ServerId { get; set; }
    }
}
