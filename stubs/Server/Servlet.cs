// Stand-in for the app's server: the servlet's actions, chosen by the "action" parameter, each
// checked against its credentials, session or token and answered from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Server
{
    internal class Servlet
    {
        private const int SyncPageSize = 200;
        private const int CasesPageSize = 50;
        private const int DocumentsPageSize = 20;

        private readonly Store _store;

        public Servlet(Store store)
        {
            _store = store;
        }

        /// <summary>The answer to serialize, null for an empty body.</summary>
        public object Answer(Request r)
        {
            switch (r["action"])
            {
                case "login": return Login(r, false);
                case "checkUserExist": return Login(r, true);
                case "logout":
                    _store.Sessions.Remove(r["sessionId"] ?? "");
                    return true;
                case "resources": return Sync(r, _ => new SyncResultDto<ResourceDto> { NewValues = _store.Resources.ToList() });
                case "systemTables": return Sync(r, _ => new SyncResultDto<SystemTableEntityDto> { NewValues = _store.SystemTables.ToList() });
                case "users": return Sync(r, _ => SyncContacts(r));
                case "appointmentLinks": return Sync(r, session => SyncAppointmentLinks(r, session));
                case "appointments": return Sync(r, session => SyncAppointments(r, session));
                case "cases": return Sync(r, _ => SyncCases(r));
            }

            var user = TokenUser(r);
            switch (r["action"])
            {
                case "appointments/appointmentscosts":
                    var ids = r.Json<List<int>>("appointmentsids") ?? new();
                    return Paged(_store.Appointments.Where(a => ids.Contains(a.Id)).SelectMany(a => a.ListaCosti), 0, int.MaxValue);
                case "appointments/linkeddocuments":
                    var linked = _store.AppointmentDocuments.GetValueOrDefault(r.Int("appointmentid")) ?? new();
                    return Paged(_store.Documents.Where(d => linked.Contains(d.Id)), 0, int.MaxValue);
                case "appointments/detail":
                    var appointment = _store.Appointments.FirstOrDefault(a => a.Id == r.Int("appointmentid"));
                    return appointment == null ? null : WithNames(appointment) with { Pratica = _store.Cases.FirstOrDefault(c => c.Id == appointment.IdPratica) };
                case "appointments/insert":
                case "appointments/update":
                    var saved = _store.SaveAppointment(r.Json<AppointmentDto>("entity"), user.ResourceId);
                    return Crud(saved.Id, saved.DataModifica, WithNames(saved));
                case "appointments/delete":
                    var deleted = r.Json<AppointmentDto>("entity");
                    _store.DeleteAppointment(deleted.Id);
                    return Crud<AppointmentDto>(deleted.Id, _store.Now, null);
                case "users/detail":
                    return _store.Contacts.FirstOrDefault(c => c.Id == r.Int("contactid"));
                case "users/insert":
                case "users/update":
                    var contact = _store.SaveContact(r.Json<ContactDto>("entity"));
                    return Crud(contact.Id, contact.DataModifica, contact);
                case "cases/all": return Paged(FindCases(r.Json<CasesFilter>("casesfilter") ?? new()), r.Int("page"), CasesPageSize);
                case "cases/detail": return _store.Cases.FirstOrDefault(c => c.Id == r.Int("caseid"));
                case "cases/activities": return Paged(FindActivities(r.Int("caseid"), r.Json<CaseActivitiesFilter>("caseactivitiesfilter") ?? new()), 0, int.MaxValue);
                case "cases/availablecategories":
                    return Paged(_store.Appointments.Where(a => a.IdPratica == r.Int("caseid") && !string.IsNullOrEmpty(a.Categoria)).Select(a => a.Categoria).Distinct(), 0, int.MaxValue);
                case "cases/update":
                    return _store.UpdateCase(r.Json<FolderDto>("casetoupdate")) ?? throw new Fault(Fault.Error, "Pratica non trovata");
                case "documents/all": return Paged(FindDocuments(r.Json<DocumentFilter>("documentfilter") ?? new()), r.Int("page"), DocumentsPageSize);
                case "documents/delete": return new RequestResponseDto { Result = _store.DeleteDocument(r.Json<DocumentDto>("document").Id) };
                case "documents/can-download":
                    var id = r.Int("documentid");
                    return new RequestResponseDto { Result = _store.Files.ContainsKey(id) && _store.Documents.Any(d => d.Id == id) };
                case "documents/download":
                    var document = _store.Documents.FirstOrDefault(d => d.Id == r.Int("documentid"));
                    return document != null && _store.Files.TryGetValue(document.Id, out var text)
                        ? new DocumentDownload(document.Nome, Encoding.UTF8.GetBytes(text))
                        : throw new Fault(Fault.Error, "Documento non trovato");
                default:
                    throw new Fault(Fault.Error, "Azione sconosciuta: " + r["action"]);
            }
        }

        #region Login

        /// <summary>
        /// A password login opens a session unless the user already holds as many as allowed; a
        /// login with the token of an earlier one is refused as expired once that token is no
        /// longer valid. A check only tells whether the credentials are right.
        /// </summary>
        private LoginResultDto Login(Request r, bool check)
        {
            var user = _store.Users.FirstOrDefault(u => string.Equals(u.Username, r["username"], StringComparison.OrdinalIgnoreCase));
            if (r["password"] == null)
            {
                if (user == null || user.Token != r["token"])
                {
                    throw new Fault(Fault.SessionExpired, "Sessione scaduta");
                }
            }
            else if (user == null || user.Password != r["password"])
            {
                throw new Fault(Fault.WrongLogin, "Nome utente o password errati");
            }
            if (check)
            {
                return new LoginResultDto { SessionId = "0", UserId = user.ResourceId };
            }
            if (user.MaxLogins > 0 && _store.Sessions.Values.Count(s => s.UserId == user.ResourceId) >= user.MaxLogins)
            {
                throw new Fault(Fault.LimitOfAccessReached, user.MaxLogins.ToString());
            }

            var sessionId = Guid.NewGuid().ToString("N");
            _store.Sessions[sessionId] = new Session { UserId = user.ResourceId };
            return new LoginResultDto
            {
                SessionId = sessionId,
                ServletVersion = "20240101",
                UserId = user.ResourceId,
                NewSyncDate = _store.Now,
                ContactsFlags = user.ContactsFlags,
                AppointmentsFlags = user.AppointmentsFlags,
                DocumentsFlags = user.DocumentsFlags,
                CasesFlags = user.CasesFlags,
                JudicialDataAccess = user.JudicialDataAccess,
                Token = user.Token,
            };
        }

        private User TokenUser(Request r)
        {
            var user = _store.Users.FirstOrDefault(u => string.Equals(u.Username, r["username"], StringComparison.OrdinalIgnoreCase));
            return user != null && user.Token == r["token"] ? user : throw new Fault(Fault.SessionExpired, "Sessione scaduta");
        }

        #endregion

        #region Sync

        /// <summary>
        /// The whole answer is made on page 0, after the uploads it carries, and kept in the
        /// session, so the pages that follow are slices of one stable list.
        /// </summary>
        private SyncResultDto<T> Sync<T>(Request r, Func<Session, SyncResultDto<T>> answer)
        {
            if (!_store.Sessions.TryGetValue(r["sessionId"] ?? "", out var session) || session.UserId != r.Int("userId"))
            {
                throw new Fault(Fault.SessionExpired, "Sessione scaduta");
            }
            var page = r.Int("page");
            if (page == 0 || !session.Results.TryGetValue(r["action"], out var result))
            {
                session.Results[r["action"]] = result = answer(session);
            }
            var all = (SyncResultDto<T>)result;
            var items = all.NewValues.Select(v => (List: 0, Value: v))
                .Concat(all.ModifiedValues.Select(v => (List: 1, Value: v)))
                .Concat(all.DeletedValues.Select(v => (List: 2, Value: v)))
                .ToList();
            var slice = items.Skip(page * SyncPageSize).Take(SyncPageSize).ToList();
            return new SyncResultDto<T>
            {
                NewValues = slice.Where(i => i.List == 0).Select(i => i.Value).ToList(),
                ModifiedValues = slice.Where(i => i.List == 1).Select(i => i.Value).ToList(),
                DeletedValues = slice.Where(i => i.List == 2).Select(i => i.Value).ToList(),
                NextPage = items.Count > (page + 1) * SyncPageSize,
            };
        }

        /// <summary>
        /// Without a last sync date, everything in NewValues; with one, what changed since in
        /// ModifiedValues (the app adds what it does not have) and what was deleted since.
        /// </summary>
        private static SyncResultDto<T> Changes<T>(Request r, IEnumerable<T> items, Func<T, DateTime> modified,
            IEnumerable<(int Id, DateTime At)> deleted, Func<int, T> tombstone)
        {
            var last = r.Date("lastSyncDate");
            if (last == null)
            {
                return new SyncResultDto<T> { NewValues = items.ToList() };
            }
            return new SyncResultDto<T>
            {
                ModifiedValues = items.Where(i => modified(i) >= last).ToList(),
                DeletedValues = deleted.Where(d => d.At >= last).Select(d => tombstone(d.Id)).ToList(),
            };
        }

        private static void Upload<T>(Request r, Action<T> save, Action<T> delete)
        {
            foreach (var item in (r.Json<List<T>>("newValues") ?? new()).Concat(r.Json<List<T>>("modifiedValues") ?? new()))
            {
                save(item);
            }
            foreach (var item in r.Json<List<T>>("deletedValues") ?? new())
            {
                delete(item);
            }
        }

        private SyncResultDto<ContactDto> SyncContacts(Request r)
        {
            Upload<ContactDto>(r, c => _store.SaveContact(c), c => _store.DeleteContact(c.Id));
            return Changes(r, _store.Contacts.OrderBy(c => c.Id), c => c.DataModifica, _store.DeletedContacts, id => new ContactDto { Id = id });
        }

        /// <summary>The resources whose agenda the app syncs: those of the filter, and the user's own unless excluded.</summary>
        private static List<int> AgendaResources(Request r, Session session)
        {
            var resources = r.Json<AppointmentFilter>("appointmentFilter")?.Resources ?? new();
            if (r["excludeLoggedResource"] != "true")
            {
                resources.Add(session.UserId);
            }
            return resources;
        }

        private SyncResultDto<LinkAppointmentDto> SyncAppointmentLinks(Request r, Session session)
        {
            var last = r.Date("lastSyncDate");
            var resources = AgendaResources(r, session);
            return new SyncResultDto<LinkAppointmentDto>
            {
                DeletedValues = last == null
                    ? new()
                    : _store.RemovedLinks.Where(l => l.At >= last && resources.Contains(l.Link.IdRisorsa)).Select(l => l.Link).ToList(),
            };
        }

        private SyncResultDto<AppointmentDto> SyncAppointments(Request r, Session session)
        {
            Upload<AppointmentDto>(r, a => _store.SaveAppointment(a, session.UserId), a => _store.DeleteAppointment(a.Id));
            var resources = AgendaResources(r, session);
            var from = r.Date("fromSyncDate") ?? DateTime.MinValue;
            var inScope = _store.Appointments
                .Where(a => a.ListaInAgendaDi.Any(l => resources.Contains(l.IdRisorsa)) && (a.DataAgenda >= from || a.DataFine >= from))
                .OrderBy(a => a.Id)
                .Select(WithNames);
            return Changes(r, inScope, a => a.DataModifica, _store.DeletedAppointments, id => new AppointmentDto { Id = id });
        }

        /// <summary>The cases the app's appointments refer to: those it lacks, and those changed since its last sync.</summary>
        private SyncResultDto<FolderDto> SyncCases(Request r)
        {
            var last = r.Date("lastSyncDate");
            var requested = r.Json<CasesSyncRequest>("casesSyncRequest")?.CasesToSync ?? new();
            return new SyncResultDto<FolderDto>
            {
                NewValues = _store.Cases
                    .Where(c => requested.Any(q => q.Id == c.Id && (q.IsNew || last == null || c.DataModifica >= last)))
                    .OrderBy(c => c.Id)
                    .ToList(),
            };
        }

        #endregion

        #region Queries

        /// <summary>An appointment as sent, with the names of its contact and person.</summary>
        private AppointmentDto WithNames(AppointmentDto appointment)
        {
            return appointment with { Anagrafica = NameOf(appointment.IdAnagrafica), Persona = NameOf(appointment.IdPersona) };
        }

        private ContactDto NameOf(int contactId)
        {
            var contact = _store.Contacts.FirstOrDefault(c => c.Id == contactId && c.Id != 0);
            return contact == null ? null : new ContactDto { Id = contact.Id, Nome = contact.Nome, Cognome = contact.Cognome };
        }

        private static CRUDResponseDto<T> Crud<T>(int id, DateTime modified, T entity)
        {
            return new CRUDResponseDto<T> { Id = id, ModifiedDate = modified, Entity = entity };
        }

        private static PagedListDto<T> Paged<T>(IEnumerable<T> items, int page, int pageSize)
        {
            var all = items.ToList();
            return new PagedListDto<T>
            {
                Values = all.Skip(page * pageSize).Take(pageSize).ToList(),
                NextPage = all.Count > (long)(page + 1) * pageSize,
            };
        }

        private static bool Contains(string search, params string[] texts)
        {
            return string.IsNullOrWhiteSpace(search) || texts.Any(t => t?.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase) == true);
        }

        private static bool InRange(DateTime date, DateTime from, DateTime to)
        {
            return date.Date >= from.Date && date.Date <= to.Date;
        }

        /// <summary>
        /// Cases matching the text, starting in the dates or with an appointment in them, and
        /// assigned to one of the resources (by referent or responsible); no resources, no limit.
        /// </summary>
        private IEnumerable<FolderDto> FindCases(CasesFilter filter)
        {
            var resources = filter.ResourcesIds ?? new();
            var signatures = _store.Resources.Where(res => resources.Contains(res.Id)).Select(res => res.Sigla).ToList();
            return _store.Cases
                .Where(c => Contains(filter.SearchString, c.Nome, c.Numero, c.Oggetto, c.Protocollo))
                .Where(c => !filter.FilterByDates || InRange(c.DataInizio, filter.FromDate, filter.ToDate)
                    || _store.Appointments.Any(a => a.IdPratica == c.Id && InRange(a.DataAgenda, filter.FromDate, filter.ToDate)))
                .Where(c => !resources.Any() || c.ListaRisorse.Any(l => resources.Contains(l.IdRisorsa)) || signatures.Contains(c.Responsabile))
                .OrderBy(c => c.Id);
        }

        private IEnumerable<AppointmentDto> FindActivities(int caseId, CaseActivitiesFilter filter)
        {
            return _store.Appointments
                .Where(a => a.IdPratica == caseId)
                .Where(a => !filter.FilterByDates || InRange(a.DataAgenda, filter.FromDate, filter.ToDate))
                .Where(a => string.IsNullOrEmpty(filter.Responsible) || a.Responsabile == filter.Responsible)
                .Where(a => string.IsNullOrEmpty(filter.Category) || a.Categoria == filter.Category)
                .Where(a => Contains(filter.SearchString, a.DescrizioneAgenda, a.Note))
                .OrderBy(a => a.DataAgenda).ThenBy(a => a.OraInizio)
                .Select(WithNames);
        }

        /// <summary>
        /// Documents dated in the range, matching the text (in the file too if asked), e-mails only
        /// if asked, of the case if one is given and owned by one of the resources, newest first.
        /// </summary>
        private IEnumerable<DocumentDto> FindDocuments(DocumentFilter filter)
        {
            var owners = _store.Resources.Where(res => filter.Resources?.Contains(res.Id) == true).Select(res => res.Nome).ToList();
            return _store.Documents
                .Where(d => InRange(d.DataDocumento, filter.From, filter.To))
                .Where(d => Contains(filter.SearchString, d.Nome, d.Oggetto, d.Descrizione)
                    || filter.SearchInDocuments && Contains(filter.SearchString, _store.Files.GetValueOrDefault(d.Id)))
                .Where(d => filter.SearchInEmail || d.Tipo?.Contains("mail", StringComparison.OrdinalIgnoreCase) != true)
                .Where(d => filter.FolderId == 0 || d.IdPratica == filter.FolderId)
                .Where(d => filter.Resources is not { Count: > 0 } || owners.Contains(d.DocumentoDi))
                .OrderByDescending(d => d.DataDocumento);
        }

        #endregion
    }
}
