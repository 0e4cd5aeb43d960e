/*
 * Static lookup point for the sync modules. Each property asks the Injector for the module
 * registered under its AbstractSyncModule type pair, so callers depend only on the abstract base.
 * Nothing is cached here, and every read calls Injector.Resolve again.
 */
using Core.SAL.DTO;
using Domain;

namespace Core.SAL.SyncModules
{
    static class SyncModuleManager
    {
        public static AbstractSyncModule<ContactDto, Contact> ContactSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<ContactDto, Contact>>();
            }
        }

        public static AbstractSyncModule<AppointmentDto, Appointment> AppointmentSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<AppointmentDto, Appointment>>();
            }
        }

        public static AbstractSyncModule<LinkAppointmentDto, ResourceAppointment> ResourceAppointmentSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<LinkAppointmentDto, ResourceAppointment>>();
            }
        }

        /// <summary>
        /// Resolved by the concrete AppointmentSyncModule type rather than the abstract base, so
        /// callers reach members beyond the base class.
        /// </summary>
        public static AppointmentSyncModule AppointmentMigrationSyncModule
        {
            get
            {
                return Injector.Resolve<AppointmentSyncModule>();
            }
        }

        public static AbstractSyncModule<ResourceDto, Resource> ResourceSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<ResourceDto, Resource>>();
            }
        }

        public static AbstractSyncModule<SystemTableEntityDto, SystemTableEntity> SystemTableSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<SystemTableEntityDto, SystemTableEntity>>();
            }
        }

        public static AbstractSyncModule<FolderDto, Folder> FolderSyncModule
        {
            get
            {
                return Injector.Resolve<AbstractSyncModule<FolderDto, Folder>>();
            }
        }

    }
}
