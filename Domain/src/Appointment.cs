using System;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Domain
{
    /// <summary>
    /// Local row for an agenda item; times are split across OrganizerDate (day) and StartHour and
    /// Length (time of day only), so a full moment must be rebuilt from both.
    /// </summary>
    public class Appointment : ISyncEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        // Global Primary Key
        public int ServerId { get; set; }
        // A textual description of the appointment
        public string Description { get; set; }

        public string Category { get; set; }
        // Start date of the appointment
        public DateTime StartDate { get; set; }
        // End date of the appointment
        public DateTime EndDate { get; set; }
        // Notification date/time of the appointment
        public DateTime NotificationDate { get; set; }
        // Date on which the appointment has to be carried out
        [Indexed]
        public DateTime OrganizerDate { get; set; }
        // The start hour of the appointment
        public DateTime StartHour { get; set; }
        // The length of the appointment
        public DateTime Length { get; set; }
        // Date of eviction
        public DateTime PostponedDate { get; set; }
        // Date of postponement of the appointment
        public DateTime PostponedDateApp { get; set; }
        // Date of the previous hearing
        public DateTime PreviousHearingDate { get; set; }
        // It defines if the appointment is passed or not
        public bool Done { get; set; }
        // It defines if the appointment is passed or not for the resource
        public bool DoneApp { get; set; }
        // Displays the appointment responsible
        public string Responsible { get; set; }
        // Type of appointment
        public AppointmentType Type { get; set; }
        // The description note
        public string Note { get; set; }
        // Signs if the appointment is on season or not
        public bool OutOfTown { get; set; }
        // The appointment has been hitherto entered in the office or from others sources
        // This could be easy either viandante, touch, kiosk or any other sources
        // Appointment reserved is a double control appointment (server and mobile)
        // during the transfer (download), if you have a reserved appointment not reserved in masterdb will have to be delete locally
        public bool Reserved { get; set; }
        // Case identifier
        public int FolderId { get; set; }
        // Contact or person identifier
        public int PersonId { get; set; }
        // Contact identifier
        public int ContactId { get; set; }
        // Address
        public string Address { get; set; }
        // Telephone number
        public string Phonenumber { get; set; }
        // Description note
        public int NoteId { get; set; }
        // Object of the appointment
        public string Place { get; set; }
        // Defines whether or not the appointment is linked to others
        public bool LinkedAppointments { get; set; }
        // Defines if the appointment has a performance or not
        public bool HasPerformance { get; set; }
        // Synching Information
        public SyncState State { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string PersonName { get; set; }
        public string ContactName { get; set; }
        public string FolderContactDescription { get; set; }

        /// <summary>
        /// Ignored members are not stored by SQLite-net and must be loaded separately; they are
        /// null on a fresh query.
        /// </summary>
        [Ignore]
        public List<ResourceAppointment> ResourceAppointments { get; set; }
        [Ignore]
        public List<Resource> Resources { get; set; }
        [Ignore]
        public List<AppointmentCost> Costs { get; set; }
        [Ignore]
        public Folder Folder { get; set; }
        [Ignore]
        public Contact Contact { get; set; }
        [Ignore]
        public Contact Person { get; set; }
        [Ignore]
        public DateTime AppointmentDate 
        {
            // The getter drops the time part, while the setter stores the value as given, so a
            // time passed in survives in OrganizerDate.
            get { return this.OrganizerDate.Date; }
            set { this.OrganizerDate = value; }
        }
        /// <summary>
        /// A public field, not a property, so SQLite-net does not store it and Clone does not copy
        /// it.
        /// </summary>
        public bool CompletedFromMobile;

        [Ignore]
        public DateTime StartDateTime
        {
            get
            {
                // To-do items have no hour, so only the day is returned.
                if (this.Type == AppointmentType.Todo)
                {
                    return this.AppointmentDate.Date;
                }

                // Adds StartHour's time of day to the day, e.g. day 2024-03-05 with StartHour
                // 09:30:00 gives 09:30 on that day.
                return this.AppointmentDate.AddSeconds(this.StartHour.Second).AddMinutes(this.StartHour.Minute).AddHours(this.StartHour.Hour);
            }
        }

        [Ignore]
        private DateTime StartDateTimeActual
        {
            get
            {
                if (this.Type == AppointmentType.Todo)
                {
                    return this.StartDate.Date;
                }

                return this.StartDate.AddSeconds(this.StartHour.Second).AddMinutes(this.StartHour.Minute).AddHours(this.StartHour.Hour);
            }
        }

        [Ignore]
        public string TotalHoursString
        {
            get
            {
                float tot = 0;
                // Rendo invalide length in un intero di minuti tot, il risultato è la somma dei minuti da sommare per le ore
                // dove il numero di giorni alias il difflengthtodates deve ritornare l'approssimazione per eccesso
                for (int i = 0; i < (this.EndDate.Date - this.StartDateTimeActual.Date).TotalDays + 1; i++)
                    tot = (tot + (this.Length.Minute + (this.Length.Hour * 60)));
                return string.Format("{0}:{1}", ((int)(tot / 60)).ToString("00"), (tot % 60).ToString("00"));
            }
        }

        [Ignore]
        public decimal TotalWorkedHours
        {
            get
            {
                // No costs loaded or none logged both give zero.
                if (this.Costs == null || this.Costs.Count == 0)
                    return decimal.Zero;

                decimal totalWorkedHours = decimal.Zero;

                // Sums Qty of every cost whatever its UnitType.
                this.Costs.ForEach(ac => totalWorkedHours += ac.Qty);
                
                return totalWorkedHours;
            }
        }


        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// List and navigation members are copied by reference, so both objects share the same
        /// lists afterwards; FolderContactDescription is not copied.
        /// </summary>
        public static Appointment Clone(Appointment source, Appointment destination, bool cloneIds = true)
        {
            if (cloneIds)
            {
                destination.Id = source.Id;
            }

            destination.FolderId = source.FolderId;
            destination.PersonId = source.PersonId;
            destination.ContactId = source.ContactId;
            destination.ServerId = source.ServerId;
            destination.Description = source.Description;
            destination.Category = source.Category;
            destination.StartDate = source.StartDate;
            destination.EndDate = source.EndDate;
            destination.NotificationDate = source.NotificationDate;
            destination.OrganizerDate = source.OrganizerDate;
            destination.StartHour = source.StartHour;
            destination.Length = source.Length;
            destination.PostponedDate = source.PostponedDate;
            destination.PostponedDateApp = source.PostponedDateApp;
            destination.PreviousHearingDate = source.PreviousHearingDate;
            destination.Done = source.Done;
            destination.DoneApp = source.DoneApp;
            destination.Responsible = source.Responsible;
            destination.Type = source.Type;
            destination.Note = source.Note;
            destination.NoteId = source.NoteId;
            destination.OutOfTown = source.OutOfTown;
            destination.Reserved = source.Reserved;
            destination.Folder = source.Folder;
            destination.Contact = source.Contact;
            destination.Person = source.Person;
            destination.Address = source.Address;
            destination.Phonenumber = source.Phonenumber;
            destination.Resources = source.Resources;
            destination.Costs = source.Costs;
            destination.ResourceAppointments = source.ResourceAppointments;
            destination.Place = source.Place;
            destination.LinkedAppointments = source.LinkedAppointments;
            destination.HasPerformance = source.HasPerformance;
            destination.ModifiedDate = source.ModifiedDate;
            destination.PersonName = source.PersonName;
            destination.ContactName = source.ContactName;
            destination.State = source.State;
            return destination;
        }
    }

    public enum AppointmentType
    {
        Appointment = 0,
        Hearing = 1,
        Todo = 2,
        Absence = 3,
        Canceled = 4,
        Email = 5,
        Misc = 6,
        Postponed = 7,
        Intern = 8
    }
}
