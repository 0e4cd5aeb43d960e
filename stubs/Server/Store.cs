// Stand-in for the app's server: its in-memory store, loaded from the data file at start. It keeps
// users and their sessions, the practice's entities with server ids and change times, and the
// tombstones of what was deleted, so that each sync can answer what changed since a date.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Server
{
    /// <summary>
    /// A login of the data file: the resource it is, its password and its module permissions.
    /// </summary>
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int ResourceId { get; set; }
        public int ContactsFlags { get; set; } = int.MaxValue;
        public int AppointmentsFlags { get; set; } = int.MaxValue;
        public int DocumentsFlags { get; set; } = int.MaxValue;
        public int CasesFlags { get; set; } = int.MaxValue;
        public bool JudicialDataAccess { get; set; } = true;
        /// <summary>Sessions the user may hold at once; 0 means no limit.</summary>
        public int MaxLogins { get; set; }
        /// <summary>Sessions already open on other devices when the server starts.</summary>
        public int OpenSessions { get; set; }

        /// <summary>
        /// Stable while the password stays the same, so a device keeps its login across server
        /// restarts and loses it when the password changes.
        /// </summary>
        public string Token => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Username + "\n" + Password)))[..32];
    }

    public class Session
    {
        public int UserId { get; init; }
        /// <summary>Each sync action's full answer, computed on page 0 and served in slices.</summary>
        public Dictionary<string, object> Results { get; } = new();
    }

    public class Store
    {
        public List<User> Users { get; set; } = new();
        public List<ResourceDto> Resources { get; set; } = new();
        public List<SystemTableEntityDto> SystemTables { get; set; } = new();
        public List<ContactDto> Contacts { get; set; } = new();
        public List<AppointmentDto> Appointments { get; set; } = new();
        public List<FolderDto> Cases { get; set; } = new();
        public List<DocumentDto> Documents { get; set; } = new();
        /// <summary>File contents by document id.</summary>
        public Dictionary<int, string> Files { get; set; } = new();
        /// <summary>Ids of the documents linked to each appointment.</summary>
        public Dictionary<int, List<int>> AppointmentDocuments { get; set; } = new();

        public Dictionary<string, Session> Sessions { get; } = new();
        public List<(int Id, DateTime At)> DeletedContacts { get; } = new();
        public List<(int Id, DateTime At)> DeletedAppointments { get; } = new();
        public List<(LinkAppointmentDto Link, DateTime At)> RemovedLinks { get; } = new();

        /// <summary>
        /// Ids the server hands out: to what the app creates and to the addresses, links and costs
        /// of the data file. The data file keeps its own ids below this.
        /// </summary>
        private int _nextId = 10000;
        private DateTime _lastNow;

        /// <summary>
        /// Reads the data file. Its dates may be given relative to today ("+3 09:30": three days
        /// from today at 09:30), so its appointments fall in this week and the next on any day.
        /// </summary>
        public static Store Load(string dataFile)
        {
            var options = new JsonSerializerOptions(ReplacementServer.Json) { ReadCommentHandling = JsonCommentHandling.Skip };
            options.Converters.Insert(0, new WallClockConverter(DateTime.Today));
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), options);
            var now = store.Now;
            foreach (var user in store.Users)
            {
                for (var i = 0; i < user.OpenSessions; i++)
                {
                    store.Sessions[Guid.NewGuid().ToString("N")] = new Session { UserId = user.ResourceId };
                }
            }
            foreach (var contact in store.Contacts)
            {
                contact.DataModifica = now;
                foreach (var address in contact.ListaRecapiti.Concat(contact.ListaTelefoni))
                {
                    address.Id = store.NextId();
                    address.IdAnagrafica = contact.Id;
                }
                foreach (var link in contact.ListaAnagraficheCollegate)
                {
                    link.Id = store.NextId();
                    link.IdLinkPadre = contact.Id;
                }
            }
            foreach (var appointment in store.Appointments)
            {
                var start = appointment.DataInizio;
                appointment.DataInizio = appointment.DataFine = appointment.DataAgenda = appointment.DataPreavviso = start.Date;
                appointment.OraInizio = DateTime.MinValue + start.TimeOfDay;
                appointment.DataModifica = now;
                foreach (var link in appointment.ListaInAgendaDi)
                {
                    link.Id = store.NextId();
                    link.IdAttivita = appointment.Id;
                }
                foreach (var cost in appointment.ListaCosti)
                {
                    cost.Id = store.NextId();
                    cost.IdAttivita = appointment.Id;
                    cost.DataModifica = now;
                }
            }
            foreach (var folder in store.Cases)
            {
                folder.DataModifica = now;
            }
            return store;
        }

        /// <summary>
        /// The server clock, in whole seconds and never going back: the base of NewSyncDate and of
        /// every change time.
        /// </summary>
        public DateTime Now
        {
            get
            {
                var now = DateTime.Now;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                return _lastNow = now > _lastNow ? now : _lastNow;
            }
        }

        public int NextId() => _nextId++;

        public ContactDto SaveContact(ContactDto contact)
        {
            var stored = Contacts.FirstOrDefault(c => c.Id == contact.Id && c.Id != 0);
            contact.Id = stored?.Id ?? NextId();
            contact.FlagInattivo = stored?.FlagInattivo ?? 0;
            contact.FlagLegaleRap = stored?.FlagLegaleRap ?? 0;
            contact.DataModifica = Now;
            contact.ListaRecapiti = KeptAddresses(contact.ListaRecapiti, contact.Id);
            contact.ListaTelefoni = KeptAddresses(contact.ListaTelefoni, contact.Id);
            contact.ListaAnagraficheCollegate = (contact.ListaAnagraficheCollegate ?? new())
                .Where(l => l.State != 3 && l.IdAnagrafica != 0)
                .Select(l => l with { Id = l.Id == 0 ? NextId() : l.Id, IdLinkPadre = contact.Id, State = 0 })
                .ToList();
            Contacts.RemoveAll(c => c.Id == contact.Id);
            Contacts.Add(contact);
            return contact;
        }

        private List<AddressDto> KeptAddresses(List<AddressDto> addresses, int contactId)
        {
            return (addresses ?? new())
                .Where(a => a.State != 3)
                .Select(a => a with { Id = a.Id == 0 ? NextId() : a.Id, IdAnagrafica = contactId, State = 0 })
                .ToList();
        }

        public void DeleteContact(int id)
        {
            if (Contacts.RemoveAll(c => c.Id == id) > 0)
            {
                DeletedContacts.Add((id, Now));
            }
        }

        /// <summary>
        /// Creates or updates an appointment as the app sends it. Its resources are the links not
        /// marked deleted (the user's own when none is left); its costs change one by one as
        /// marked, and the costs the app leaves out stay.
        /// </summary>
        public AppointmentDto SaveAppointment(AppointmentDto appointment, int userId)
        {
            var now = Now;
            var stored = Appointments.FirstOrDefault(a => a.Id == appointment.Id && a.Id != 0);
            var id = appointment.Id = stored?.Id ?? NextId();
            appointment.CodiceGruppo = stored?.CodiceGruppo ?? 0;
            appointment.FlagHaPrestazioni = stored?.FlagHaPrestazioni ?? 0;
            appointment.Pratica = null;
            appointment.Persona = appointment.Anagrafica = null;
            appointment.DataModifica = now;

            var oldLinks = stored?.ListaInAgendaDi ?? new();
            var resources = (appointment.ListaInAgendaDi ?? new()).Where(l => l.State != 3).Select(l => l.IdRisorsa).Distinct().ToList();
            if (!resources.Any())
            {
                resources = oldLinks.Any() ? oldLinks.Select(l => l.IdRisorsa).ToList() : new List<int> { userId };
            }
            appointment.ListaInAgendaDi = resources
                .Select(r => oldLinks.FirstOrDefault(l => l.IdRisorsa == r) ?? new LinkAppointmentDto { Id = NextId(), IdAttivita = id, IdRisorsa = r })
                .ToList();
            RemovedLinks.AddRange(oldLinks.Where(l => !resources.Contains(l.IdRisorsa)).Select(l => (l, now)));

            var costs = stored?.ListaCosti.ToList() ?? new();
            foreach (var cost in appointment.ListaCosti ?? new())
            {
                var index = costs.FindIndex(c => c.Id == cost.Id && cost.Id != 0);
                if (cost.State == 3)
                {
                    if (index >= 0)
                    {
                        costs.RemoveAt(index);
                    }
                }
                else if (cost.State != 0 || index < 0)
                {
                    var saved = cost with { Id = index < 0 ? NextId() : cost.Id, IdAttivita = id, DataModifica = now, State = 0 };
                    if (index < 0)
                    {
                        costs.Add(saved);
                    }
                    else
                    {
                        costs[index] = saved;
                    }
                }
            }
            appointment.ListaCosti = costs;

            Appointments.RemoveAll(a => a.Id == id);
            Appointments.Add(appointment);
            return appointment;
        }

        public void DeleteAppointment(int id)
        {
            var stored = Appointments.FirstOrDefault(a => a.Id == id);
            if (stored == null)
            {
                return;
            }
            var now = Now;
            Appointments.Remove(stored);
            AppointmentDocuments.Remove(id);
            DeletedAppointments.Add((id, now));
            RemovedLinks.AddRange(stored.ListaInAgendaDi.Select(l => (l, now)));
        }

        /// <summary>Changes the fields of a case the app edits; judicial data and referents stay.</summary>
        public FolderDto UpdateCase(FolderDto update)
        {
            var stored = Cases.FirstOrDefault(c => c.Id == update.Id);
            if (stored == null)
            {
                return null;
            }
            var saved = update with
            {
                DescrizioneMateria = stored.DescrizioneMateria,
                DescrizioneProcedimento = stored.DescrizioneProcedimento,
                DescrizioneAutorita = stored.DescrizioneAutorita,
                DatiGiudiziali = stored.DatiGiudiziali,
                ListaRisorse = stored.ListaRisorse,
                ListaSoggetti = stored.ListaSoggetti,
                DataModifica = Now,
            };
            Cases[Cases.FindIndex(c => c.Id == update.Id)] = saved;
            return saved;
        }

        public bool DeleteDocument(int id)
        {
            Files.Remove(id);
            foreach (var linked in AppointmentDocuments.Values)
            {
                linked.Remove(id);
            }
            return Documents.RemoveAll(d => d.Id == id) > 0;
        }
    }
}
