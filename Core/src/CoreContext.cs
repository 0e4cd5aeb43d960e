/*
 * Holds the app-wide state of the core library in one lazily created `CoreContext`, and builds the
 * server endpoint URL from the configured address. `Initialize` runs the startup sequence in a
 * fixed order: it checks its arguments, stores them, creates the dependency container, registers
 * repositories and sync modules, configures mapping, modules and services, and then creates the
 * local SQLite tables. The rest of the file works from that shared state. Contact extensions save
 * a contact locally in one transaction and then push it to the server. Permission helpers combine
 * module flags from `AppSettings` with per-resource or per-user flags. Server modules build the
 * common request parameters from `CurrentUser` and the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Core.Common;
using Core.Helpers;
using Core.Repository;
using Core.Repository.CustomRepository;
using Core.SAL;
using Core.SAL.DTO;
using Core.SAL.SyncModules;
using Core.Source.Common;
using Core.Source.Repository.CustomRepository;
using Core.Source.Services.EventQueue.PendingOperations;
using Core.Utils;
using Domain;
using SQLite;
# nullable enable
namespace Core
{
    /// <summary>
    /// Every instance is the one returned by `Current`, because the constructor is private, so
    /// `this` and `Current` are the same object inside its methods.
    /// </summary>
    public class CoreContext
    {
        /// <summary>
        /// `PermissionsHelper.CanCreateContacts` and `BaseModule.BuildCommonParameters` read this
        /// with the null-forgiving operator, so it must be set before those run.
        /// `ResetCurrentInstance` clears it.
        /// </summary>
        public Resource? CurrentUser;
        public Action<SyncModuleEnum>? SyncModuleAction;
        public bool ShowAppointmentCostsAlert;
        /// <summary>
        /// Cached result of `CompleteServerUrl`, paired with `_oldServerAddress`, which holds the
        /// settings address it was built from. Both start as null and are emptied by
        /// `ResetCurrentInstance`.
        /// </summary>
        private string _completeServerUrl = null!;
        private string _oldServerAddress = null!;
        private static CoreContext? _instance;
        public event Action? OnSessionExpired;
        public ApplicationType ApplicationType { get; private set; }
        /// <summary>
        /// The limit the server named when it last refused a login for too many of them.
        /// </summary>
        public int MaxAllowedLogins { get; internal set; }
        public string DeviceIdentifier { get; private set; } = null!;
        internal string DbFolderPath { get; private set; } = null!;
        /// <summary>
        /// Creates the instance on the first read and returns that same object on every later read.
        /// </summary>
        public static CoreContext Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CoreContext();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Resolved from the container on each read, so it only works after `Initialize` has called
        /// `Injector.Configure` and the registrations have been made.
        /// </summary>
        public AbstractRegistry Registry
        {
            get
            {
                return Injector.Resolve<AbstractRegistry>();
            }
        }
        public IReportLogger ReportLogger
        {
            get
            {
                return Injector.Resolve<IReportLogger>();
            }
        }
        public string CompleteServerUrl
        {
            get
            {
                // Cache hit: a non-blank cached URL is reused only while the settings address
                // equals the one it was built from.
                if (!string.IsNullOrWhiteSpace(_completeServerUrl) && _oldServerAddress == AppSettings.Instance.ServerAddress)
                {
                    return _completeServerUrl;
                }
                // When the address is blank, the previous cached value is returned unchanged. That
                // value is null before the first build and empty after a reset.
                if (!string.IsNullOrWhiteSpace(AppSettings.Instance.ServerAddress))
                {
                    _oldServerAddress = AppSettings.Instance.ServerAddress!;
                    string serverUrl = AppSettings.Instance.ServerAddress!;
                    // Only one trailing slash is removed, so "srv//" keeps one.
                    if (serverUrl.EndsWith("/", StringComparison.CurrentCulture))
                    {
                        serverUrl = serverUrl.Remove(serverUrl.Length - 1);
                    }
                    if (!serverUrl.ToLower().StartsWith("http://", StringComparison.CurrentCulture) && !serverUrl.ToLower().StartsWith("https://", StringComparison.CurrentCulture))
                    {
                        serverUrl = serverUrl.Insert(0, "https://");
                    }
                    _completeServerUrl = serverUrl;
                    // The path is appended only when it appears nowhere in the URL
                    // (case-insensitive), so an address that already contains it is not doubled.
                    if (!_completeServerUrl.ToLower().Contains("/WE/servlet/XamarinServlet".ToLower()))
                    {
                        _completeServerUrl = _completeServerUrl.Insert(_completeServerUrl.Length, "/WE/servlet/XamarinServlet");
                    }
                }
                return _completeServerUrl;
            }
        }
        private CoreContext()
        {
        }
        /// <summary>
        /// Because this is `async void`, callers cannot await it. Any exception from `Logout` is
        /// swallowed, and `OnSessionExpired` fires in `finally` whether or not the logout
        /// succeeded.
        /// </summary>
        internal async void DispatchSessionExpired()
        {
            try
            {
                await SyncManager.Logout();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.OnSessionExpired?.Invoke();
            }
        }
        /// <summary>
        /// Resets the connection, then drops and recreates every table, then resets the settings
        /// including the database id. It clears the URL cache so the next `CompleteServerUrl` read
        /// rebuilds from the new address, and finally drops the signed-in user.
        /// </summary>
        public async Task ResetCurrentInstance()
        {
            ConnectionManager.Current.ResetConnection();
            await GenerateTables(dropTables: true);
            AppSettings.Instance.Reset(resetDatabaseId: true);
            _completeServerUrl = string.Empty;
            _oldServerAddress = string.Empty;
            CurrentUser = null;
        }
        /// <summary>
        /// Throws before any state changes if the database path is null or empty, or if the device
        /// identifier is blank. `Injector.Configure` must run before `RegisterDependencies`,
        /// because `Register` uses the container it creates. Calling this again replaces the
        /// container and discards earlier registrations. The final `Wait` blocks the caller until
        /// the table creation transaction finishes.
        /// </summary>
        public void Initialize(ApplicationType applicationType, string dbFolderPath, string deviceIdentifier)
        {
            if (string.IsNullOrEmpty(dbFolderPath))
            {
                throw new Exception("Invalid Database Path");
            }
            if (string.IsNullOrWhiteSpace(deviceIdentifier))
            {
                throw new Exception("Device identifier required");
            }
            Current.ApplicationType = applicationType;
            Current.DbFolderPath = dbFolderPath;
            Current.DeviceIdentifier = deviceIdentifier;
            Injector.Configure();
            RegisterDependencies();
            MapperConfigurator.Configure();
            Modules.RegisterModules();
            Services.RegisterServices();
            GenerateTables(dropTables: false).Wait();
        }
        /// <summary>
        /// Reading this property has side effects. It overwrites the server address in the
        /// settings, also sets the database id for `SegreteriaMobile`, and saves the settings
        /// before returning the username and password pair.
        /// </summary>
        public KeyValuePair<string, string> DefaultUserCredentials
        {
            get
            {
                string username = "Avvocato";
                string password = "DEFAULT_PASSWORD";
                AppSettings.Instance.ServerAddress = "cloud.example";
                if (ApplicationType == ApplicationType.SegreteriaMobile)
                {
                    AppSettings.Instance.DatabaseId = "115";
                    username = "Segreteria";
                    password = "DEFAULT_PASSWORD";
                }
                AppSettings.Instance.Save();
                return new KeyValuePair<string, string>(username, password);
            }
        }
        /// <summary>
        /// Every registration here is a singleton. The entry mapping `AppointmentSyncModule` to
        /// `AppointmentMigrationSyncModule` means a request for `AppointmentSyncModule` yields the
        /// migration type.
        /// </summary>
        private void RegisterDependencies()
        {
            Injector.Register<IRepository<ResourceAppointment>, BaseSyncRepository<ResourceAppointment, LinkAppointmentDto>>(LifeStyles.Singleton);
            Injector.Register<IRepository<JudicialData>, BaseRepository<JudicialData>>(LifeStyles.Singleton);
            Injector.Register<IRepository<AppointmentCost>, BaseSyncRepository<AppointmentCost, AppointmentCostDto>>(LifeStyles.Singleton);
            Injector.Register<IPendingOperationRepository, Core.Source.Repository.CustomRepository.PendingOperationRepository>(LifeStyles.Singleton);
            Injector.Register<IFolderRepository, FolderRepository>(LifeStyles.Singleton);
            Injector.Register<IContactRepository, ContactRepository>(LifeStyles.Singleton);
            Injector.Register<IRelatedContactRepository, RelatedContactRepository>(LifeStyles.Singleton);
            Injector.Register<IAppointmentRepository, AppointmentRepository>(LifeStyles.Singleton);
            Injector.Register<IAddressRepository, AddressRepository>(LifeStyles.Singleton);
            Injector.Register<IResourceRepository, ResourceRepository>(LifeStyles.Singleton);
            Injector.Register<ISystemTableEntityRepository, SystemTableEntityRepository>(LifeStyles.Singleton);
            Injector.Register<IDocumentRepository, DocumentRepository>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<ContactDto, Contact>, ContactSyncModule>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<AppointmentDto, Appointment>, AppointmentSyncModule>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<LinkAppointmentDto, ResourceAppointment>, ResourceAppointmentSyncModule>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<ResourceDto, Resource>, ResourceSyncModule>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<SystemTableEntityDto, SystemTableEntity>, SystemTableSyncModule>(LifeStyles.Singleton);
            Injector.Register<AppointmentSyncModule, AppointmentMigrationSyncModule>(LifeStyles.Singleton);
            Injector.Register<AbstractSyncModule<FolderDto, Folder>, FolderSyncModule>(LifeStyles.Singleton);
        }
        /// <summary>
        /// Runs inside one transaction on the shared connection. With `dropTables` false,
        /// sqlite-net's `CreateTable` creates missing tables and adds missing columns to existing
        /// ones, so stored rows are kept. With `dropTables` true, the same eleven tables are
        /// dropped first, which empties them.
        /// </summary>
        public Task GenerateTables(bool dropTables)
        {
            return ConnectionManager.Current.RunInTransactionAsync((SQLiteConnection conn) =>
            {
                if (dropTables)
                {
                    conn.DropTable<Address>();
                    conn.DropTable<Domain.Appointment>();
                    conn.DropTable<Contact>();
                    conn.DropTable<Folder>();
                    conn.DropTable<JudicialData>();
                    conn.DropTable<RelatedContact>();
                    conn.DropTable<Resource>();
                    conn.DropTable<ResourceAppointment>();
                    conn.DropTable<SystemTableEntity>();
                    conn.DropTable<PendingOperation>();
                    conn.DropTable<AppointmentCost>();
                }
                conn.CreateTable<Address>(CreateFlags.None);
                conn.CreateTable<Domain.Appointment>(CreateFlags.None);
                conn.CreateTable<Contact>(CreateFlags.None);
                conn.CreateTable<Folder>(CreateFlags.None);
                conn.CreateTable<JudicialData>(CreateFlags.None);
                conn.CreateTable<RelatedContact>(CreateFlags.None);
                conn.CreateTable<Resource>(CreateFlags.None);
                conn.CreateTable<ResourceAppointment>(CreateFlags.None);
                conn.CreateTable<SystemTableEntity>(CreateFlags.None);
                conn.CreateTable<PendingOperation>(CreateFlags.None);
                conn.CreateTable<AppointmentCost>(CreateFlags.None);
                return Task.CompletedTask;
            });
        }
    }
    public static class CoreUtils
    {
        /// <summary>
        /// Four-digit year and 24-hour clock, for example "2000-01-31 23:05:09".
        /// </summary>
        public static readonly string DateTimeFormatString = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Uses Newtonsoft's default settings, so the `JsonIgnore` attribute on
        /// `DocumentFilter.AvailableResources` is honoured here.
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
        /// <summary>
        /// Returns null when the JSON text is the literal null.
        /// </summary>
        public static T? Deserialize<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
        /// <summary>
        /// Joins the signatures of the non-null resources with ", ", then strips the trailing
        /// separator. For [A, null, B] with signatures "AB" and "CD", the result is "AB, CD". An
        /// empty list gives an empty string.
        /// </summary>
        public static string CreateResourceAppointmentString(List<Resource> list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Resource? item in list)
            {
                if (item != null)
                {
                    stringBuilder.Append(item.Signature + ", ");
                }
            }
            string signatures = stringBuilder.ToString();
            if (signatures.EndsWith(", ", StringComparison.Ordinal))
            {
                signatures = signatures.Substring(0, signatures.Length - ", ".Length);
            }
            return signatures;
        }
    }
    /// <summary>
    /// The defaults cover the whole `DateTime` range, search email but not documents, and use
    /// folder 0.
    /// </summary>
    public class DocumentFilter
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string SearchString { get; set; } = null!;
        public bool SearchInDocuments { get; set; }
        public bool SearchInEmail { get; set; }
        public int FolderId { get; set; }
        /// <summary>
        /// `AvailableResources` is left out of JSON. The derived `Resources` list of ids is what
        /// gets serialized in its place.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<KeyValuePair<Resource, bool>> AvailableResources { get; set; } = null!;
        /// <summary>
        /// Server ids of the resources marked true. For [(id 5, true), (id 7, false)] this gives
        /// [5]. `AvailableResources` must be set before this is read or serialized, because `Where`
        /// on a null source throws.
        /// </summary>
        public List<int> Resources => AvailableResources.Where((KeyValuePair<Resource, bool> r) => r.Value).Select((KeyValuePair<Resource, bool> r) => r.Key.ServerId).ToList();
        public DocumentFilter()
        {
            SearchInEmail = true;
            FolderId = 0;
            From = DateTime.MinValue;
            To = DateTime.MaxValue;
        }
    }
}
namespace Core
{
    public static class ContactExtensions
    {
        /// <summary>
        /// Writes the contact and its addresses and related contacts locally in one transaction,
        /// then sends the contact to the server. If the server call returns false,
        /// `InstantSyncException` is thrown. By then the local transaction has already finished, so
        /// the local writes stay in place.
        /// </summary>
        public static async Task Save(this Contact contact, List<RelatedContact> newRelatedContacts, List<Address> newAddresses, int preferentialContactId)
        {
            contact.PreferentialContactId = preferentialContactId;
            // Read before the local insert gives the contact its Id.
            bool isNew = contact.Id == 0;
            await ConnectionManager.Current.RunInTransactionAsync(delegate (SQLiteConnection connection)
            {
                // Checked again inside the transaction. This matches `isNew`, because nothing has
                // changed the `Id` between the two reads.
                if (contact.Id == 0)
                {
                    AddContact(connection, contact, newRelatedContacts, newAddresses);
                }
                else
                {
                    UpdateContact(connection, contact, newRelatedContacts, newAddresses);
                }
                return Task.CompletedTask;
            });
            // `isNew` picks add or update, because `contact.Id` is no longer 0 once `AddContact`
            // has inserted the row.
            bool synced = (isNew ? (await RepoManager.ContactRepo.InstantAddAsync(contact)) : (await RepoManager.ContactRepo.InstantUpdateAsync(contact)));
            if (!synced)
            {
                throw new Core.Exceptions.InstantSyncException();
            }
        }
        /// <summary>
        /// Always throws, so contacts cannot be deleted through this extension.
        /// </summary>
        public static Task Delete(this Contact contact)
        {
            throw new NotSupportedException("Not supported by design");
        }
        /// <summary>
        /// The permission check throws before anything is written, so the surrounding transaction
        /// adds nothing. The contact row is added first so that its `Id` can be copied into each
        /// address's `ContactId` and each related contact's `ParentId` before those rows are added.
        /// </summary>
        private static void AddContact(SQLiteConnection connection, Contact contact, List<RelatedContact> newRelatedContacts, List<Address> newAddresses)
        {
            if (!PermissionsHelper.CanCreateContacts())
            {
                throw new InvalidOperationException();
            }
            contact.Editable = true;
            RepoManager.ContactRepo.Add(connection, contact, true);
            newRelatedContacts.ForEach(delegate (RelatedContact c)
            {
                c.ParentId = contact.Id;
            });
            newAddresses.ForEach(delegate (Address a)
            {
                a.ContactId = contact.Id;
            });
            RepoManager.AddressRepo.Add(connection, newAddresses, true);
            RepoManager.RelatedContactRepo.Add(connection, newRelatedContacts, true);
        }
        /// <summary>
        /// Computes three sets (create, update, delete) for each child list by comparing the
        /// contact's current children with the ones from the form. Addresses are matched with
        /// `List.Contains`, which uses `Address` equality. Related contacts are matched by
        /// `RelatedContactId`. For current ids {10, 20} and form ids {20, 30}, 20 is updated, 10 is
        /// deleted and 30 is created.
        /// </summary>
        private static void UpdateContact(SQLiteConnection connection, Contact contact, List<RelatedContact> newRelatedContacts, List<Address> newAddresses)
        {
            List<Address> currentAddresses = contact.Addresses;
            List<RelatedContact> currentRelatedContacts = contact.RelatedContacts;
            List<Address> addressesToCreate = new List<Address>();
            List<Address> addressesToUpdate = new List<Address>();
            List<Address> addressesToDelete = new List<Address>();
            List<RelatedContact> relatedContactsToCreate = new List<RelatedContact>();
            List<RelatedContact> relatedContactsToUpdate = new List<RelatedContact>();
            List<RelatedContact> relatedContactsToDelete = new List<RelatedContact>();
            currentAddresses.ForEach(delegate (Address a)
            {
                if (newAddresses.Contains(a))
                {
                    addressesToUpdate.Add(a);
                }
                else
                {
                    addressesToDelete.Add(a);
                }
            });
            newAddresses.ForEach(delegate (Address aif)
            {
                if (!currentAddresses.Contains(aif))
                {
                    addressesToCreate.Add(aif);
                }
            });
            currentRelatedContacts.ForEach(delegate (RelatedContact current)
            {
                if (newRelatedContacts.Any((RelatedContact crl) => crl.RelatedContactId == current.RelatedContactId))
                {
                    // `First` takes the first form entry with a matching id, so later duplicates
                    // are ignored for the update.
                    RelatedContact relatedContact = newRelatedContacts.First((RelatedContact i) => i.RelatedContactId == current.RelatedContactId);
                    // The update keeps the existing row's `Id` and takes the description and id
                    // from the form entry, so the stored row is rewritten rather than replaced.
                    RelatedContact item = new RelatedContact
                    {
                        Id = current.Id,
                        Description = relatedContact.Description,
                        RelatedContactId = relatedContact.RelatedContactId,
                        ParentId = contact.Id
                    };
                    relatedContactsToUpdate.Add(item);
                }
                else
                {
                    relatedContactsToDelete.Add(current);
                }
            });
            newRelatedContacts.ForEach(delegate (RelatedContact inForm)
            {
                // A form entry with no current match is created as it came from the form.
                if (currentRelatedContacts.All((RelatedContact crl) => crl.RelatedContactId != inForm.RelatedContactId))
                {
                    relatedContactsToCreate.Add(inForm);
                }
            });
            // All child writes and the final contact update share the caller's connection, so they
            // commit or fail together with the transaction opened in `Save`.
            RepoManager.AddressRepo.Add(connection, addressesToCreate, true);
            RepoManager.AddressRepo.Delete(connection, addressesToDelete, true);
            RepoManager.AddressRepo.Update(connection, addressesToUpdate, true);
            RepoManager.RelatedContactRepo.Add(connection, relatedContactsToCreate, true);
            RepoManager.RelatedContactRepo.Delete(connection, relatedContactsToDelete, true);
            RepoManager.RelatedContactRepo.Update(connection, relatedContactsToUpdate, true);
            RepoManager.ContactRepo.Update(connection, contact, true);
        }
    }
    /// <summary>
    /// Equality and hashing are both computed on the value that `expr` projects from each object,
    /// so two objects with equal projected keys count as the same. Two objects compare equal only
    /// when the first projection is non-null and `Equals` the second. `GetHashCode` calls
    /// `GetHashCode` on the projected value, so the projection must give the same value for equal
    /// items.
    /// </summary>
    public class GenericComparer<T> : IEqualityComparer<T> where T : class
    {
        private Func<T, object> _expr { get; set; } = null!;
        public GenericComparer(Func<T, object> expr)
        {
            this._expr = expr;
        }
        public bool Equals(T x, T y)
        {
            object? obj = _expr(x);
            object? value = _expr(y);
            if (obj != null && obj.Equals(value))
            {
                return true;
            }
            return false;
        }
        public int GetHashCode(T obj)
        {
            return _expr(obj).GetHashCode();
        }
    }
    /// <summary>
    /// Module-level flags come from `AppSettings`. Depending on the check, these are combined with
    /// a resource's flags, the current user's flags or a contact's own fields.
    /// </summary>
    public static class PermissionsHelper
    {
        public static bool CanReadAppointments(Resource resource)
        {
            return resource.AppointmentsPermissionFlags.HasFlag(Permission.Read);
        }
        public static bool CanCreateAppointments()
        {
            return AppSettings.Instance.AppointmentsModulePermission.HasFlag(Permission.Insert);
        }
        /// <summary>
        /// Requires the module's Update flag and at least one resource holding Update. An
        /// appointment with no resources returns false.
        /// </summary>
        public static bool CanUpdate(Domain.Appointment appointment)
        {
            if (!AppSettings.Instance.AppointmentsModulePermission.HasFlag(Permission.Update))
            {
                return false;
            }
            if (appointment.Resources.Any((Resource r) => r.AppointmentsPermissionFlags.HasFlag(Permission.Update)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Requires the module's Delete flag and no cost marked non-editable. Then an appointment
        /// with no resources returns true, and otherwise every resource must hold Delete. For
        /// example, resources with flags {Delete} and {Read} give false.
        /// </summary>
        public static bool CanDelete(Domain.Appointment? appointment)
        {
            if (!AppSettings.Instance.AppointmentsModulePermission.HasFlag(Permission.Delete))
            {
                return false;
            }
            if (!(appointment?.Costs).IsNullOrEmpty())
            {
                if (appointment!.Costs.Any((AppointmentCost ac) => !ac.Editable))
                {
                    return false;
                }
            }
            if (appointment!.Resources.IsNullOrEmpty())
            {
                return true;
            }
            return appointment.Resources.All((Resource r) => r.AppointmentsPermissionFlags.HasFlag(Permission.Delete));
        }
        /// <summary>
        /// Changes the list in place, keeping only resources that hold both Insert and Delete.
        /// Removals are collected first and applied afterwards, because removing from a `List`
        /// while enumerating it with `foreach` throws `InvalidOperationException`.
        /// </summary>
        public static void FilterSelectableResources(List<Resource> resources)
        {
            List<Resource> list = new List<Resource>();
            foreach (Resource resource in resources)
            {
                if (!resource.AppointmentsPermissionFlags.HasFlag(Permission.Insert) || !resource.AppointmentsPermissionFlags.HasFlag(Permission.Delete))
                {
                    list.Add(resource);
                }
            }
            list.ForEach(delegate (Resource i)
            {
                resources.Remove(i);
            });
        }
        public static bool CanAccessAppointments()
        {
            return AppSettings.Instance.AppointmentsModulePermission.HasFlag(Permission.Access);
        }
        public static bool CanAccessContacts()
        {
            return AppSettings.Instance.ContactsModulePermission.HasFlag(Permission.Access);
        }
        /// <summary>
        /// Both the module flag and the current user's contact Insert flag are needed.
        /// `CurrentUser` must be set whenever the module flag allows Insert.
        /// </summary>
        public static bool CanCreateContacts()
        {
            if (AppSettings.Instance.ContactsModulePermission.HasFlag(Permission.Insert))
            {
                return CoreContext.Current.CurrentUser!.ContactsPermissionFlags.HasFlag(Permission.Insert);
            }
            return false;
        }
        /// <summary>
        /// An extension method that accepts null. A null contact gives false, and otherwise access
        /// depends only on `BlockDetailsAccess`.
        /// </summary>
        public static bool CanReadContactDetails(this Contact? contact)
        {
            if (contact != null)
            {
                return !contact.BlockDetailsAccess;
            }
            return false;
        }
        public static bool CanUpdate(this Contact contact)
        {
            return contact.Editable;
        }
        public static bool CanAccessDocuments()
        {
            return AppSettings.Instance.DocumentsModulePermission.HasFlag(Permission.Access);
        }
        public static bool CanReadCases(Resource resource)
        {
            return AppSettings.Instance.CasesModulePermission.HasFlag(Permission.Read);
        }
        public static bool CanUpdate(Folder @case)
        {
            return AppSettings.Instance.CasesModulePermission.HasFlag(Permission.Update);
        }
        public static bool CanAccessCases()
        {
            return AppSettings.Instance.CasesModulePermission.HasFlag(Permission.Access);
        }
        /// <summary>
        /// Returns true unconditionally, so no setting restricts timesheet access.
        /// </summary>
        public static bool CanAccessTimeSheets()
        {
            return true;
        }
    }
    /// <summary>
    /// A static wrapper over one SimpleInjector container. `Configure` must run before any
    /// `Register` or `Resolve`, and calling it again replaces the container. SimpleInjector locks a
    /// container on its first resolve, so all registrations must come before the first `Resolve`.
    /// </summary>
    public static class Injector
    {
        private static SimpleInjector.Container _resolverContainer = null!;
        public static void Configure()
        {
            _resolverContainer = new SimpleInjector.Container();
            // A repeated registration for the same service replaces the earlier one instead of
            // throwing.
            _resolverContainer.Options.AllowOverridingRegistrations = true;
        }
        /// <summary>
        /// SimpleInjector throws `ActivationException` when `T` cannot be resolved from the
        /// registrations.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return _resolverContainer.GetInstance<T>();
        }
        public static void Register<TInterface, TImplementation>(LifeStyles lifeStyleType = LifeStyles.Transient) where TInterface : class where TImplementation : class, TInterface
        {
            _resolverContainer.Register<TInterface, TImplementation>(ToStandardLifeStyle(lifeStyleType));
        }
        public static void Register<TInterface, TImplementation>(Func<TImplementation> constructor, LifeStyles lifeStyleType = LifeStyles.Transient) where TInterface : class where TImplementation : class, TInterface
        {
            _resolverContainer.Register(typeof(TInterface), constructor, ToStandardLifeStyle(lifeStyleType));
        }
        public static void Register<TInterface>(Func<TInterface> constructor, LifeStyles lifeStyleType = LifeStyles.Transient) where TInterface : class
        {
            _resolverContainer.Register(typeof(TInterface), constructor, ToStandardLifeStyle(lifeStyleType));
        }
        public static void Register<TService>(LifeStyles lifeStyleType = LifeStyles.Transient) where TService : class
        {
            _resolverContainer.Register<TService>(ToStandardLifeStyle(lifeStyleType));
        }
        /// <summary>
        /// Any value other than `Singleton` maps to `Transient`.
        /// </summary>
        private static SimpleInjector.Lifestyle ToStandardLifeStyle(LifeStyles lifeStyleType)
        {
            if (lifeStyleType != LifeStyles.Singleton)
            {
                return SimpleInjector.Lifestyle.Transient;
            }
            return SimpleInjector.Lifestyle.Singleton;
        }
    }
    /// <summary>
    /// Each call posts the common parameters plus its own arguments to `CompleteServerUrl`. It then
    /// maps the returned page of DTOs to domain objects with AutoMapper, which relies on
    /// `MapperConfigurator.Configure` having run in `Initialize`.
    /// </summary>
    public class AppointmentModule : BaseModule
    {
        protected override string ModulePath => "appointments";
        public async Task<List<Domain.Document>> GetAppointmentLinkedDocumentsAsync(int appointmentId)
        {
            List<KeyValuePair<string, string>> args = BuildCommonParameters("linkeddocuments");
            args.Add(new KeyValuePair<string, string>("appointmentid", appointmentId.ToString()));
            return (await ServiceUtils.PostAsync<PagedListDto<Core.SAL.DTO.DocumentDto>>(CoreContext.Current.CompleteServerUrl, args, 20)).Values.Select((Core.SAL.DTO.DocumentDto docDto) => Mapper.Map<Core.SAL.DTO.DocumentDto, Domain.Document>(docDto)).ToList();
        }
        public async Task<List<AppointmentCost>> GetCostsFromAppointmentsIdsAsync(List<int> appointmentIdsToUpdate)
        {
            List<KeyValuePair<string, string>> args = BuildCommonParameters("appointmentscosts");
            // The ids are sent as one JSON array string, so the list [3, 8] becomes "[3,8]".
            args.Add(new KeyValuePair<string, string>("appointmentsids", Newtonsoft.Json.JsonConvert.SerializeObject(appointmentIdsToUpdate)));
            return (await ServiceUtils.PostAsync<PagedListDto<AppointmentCostDto>>(CoreContext.Current.CompleteServerUrl, args, 20)).Values.Select((AppointmentCostDto acDto) => Mapper.Map<AppointmentCostDto, AppointmentCost>(acDto)).ToList();
        }
    }
    public abstract class BaseModule
    {
        protected abstract string ModulePath { get; }

        /// <summary>
        /// Needs `CurrentUser` to be set, and its `Password` value is sent as the token. Enum
        /// values are sent as integer strings. A null action adds no action entry. Otherwise the
        /// action is prefixed with `ModulePath`, so `AppointmentModule` with "appointmentscosts"
        /// sends "appointments/appointmentscosts".
        /// </summary>
        protected List<KeyValuePair<string, string>> BuildCommonParameters(string? action)
        {
            int serverId = CoreContext.Current.CurrentUser!.ServerId;
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("userId", serverId.ToString()),
                new KeyValuePair<string, string>("username", CoreContext.Current.CurrentUser!.Username),
                new KeyValuePair<string, string>("token", CoreContext.Current.CurrentUser!.Password),
                new KeyValuePair<string, string>("databaseId", AppSettings.Instance.DatabaseId!),
                new KeyValuePair<string, string>("applicationId", ((int)CoreContext.Current.ApplicationType).ToString()),
                new KeyValuePair<string, string>("authType", ((int)AppSettings.Instance.AuthType).ToString())
            };
            if (action != null)
            {
                list.Add(new KeyValuePair<string, string>("action", ModulePath + "/" + action));
            }
            return list;
        }
    }
}
