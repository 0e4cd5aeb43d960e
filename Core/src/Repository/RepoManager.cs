/*
 * Static shortcuts to the repository interfaces. Each property calls Injector.Resolve every time
 * it is read, so the instance returned depends on how that type is registered. The sync
 * repositories reach contacts through ContactRepo when they convert contact ids.
 */
using Core.Repository.CustomRepository;

namespace Core.Repository
{
    public static class RepoManager
    {
        #region Special Repos (Meta Indexed)
        public static IContactRepository ContactRepo => Injector.Resolve<IContactRepository>();
        public static IAppointmentRepository AppointmentRepo => Injector.Resolve<IAppointmentRepository>();
        public static IResourceRepository ResourceRepo => Injector.Resolve<IResourceRepository>();
        public static IAddressRepository AddressRepo => Injector.Resolve<IAddressRepository>();
        public static IRelatedContactRepository RelatedContactRepo => Injector.Resolve<IRelatedContactRepository>();
        public static IRepository<Domain.ResourceAppointment> ResourceAppointmentRepo => Injector.Resolve<IRepository<Domain.ResourceAppointment>>();
        public static IRepository<Domain.AppointmentCost> AppointmentCostRepo => Injector.Resolve<IRepository<Domain.AppointmentCost>>();
        public static IFolderRepository FolderRepo => Injector.Resolve<IFolderRepository>();
        public static IRepository<Domain.JudicialData> JudicialDataRepo => Injector.Resolve<IRepository<Domain.JudicialData>>();
        public static ISystemTableEntityRepository SystemTableRepo => Injector.Resolve<ISystemTableEntityRepository>();
        public static IDocumentRepository DocumentRepo => Injector.Resolve<IDocumentRepository>();

        /// <summary>
        /// Internal, so it can be reached only from inside this assembly, unlike the public
        /// repositories above.
        /// </summary>
        internal static Source.Repository.CustomRepository.IPendingOperationRepository PendingOperationRepo => Injector.Resolve<Source.Repository.CustomRepository.IPendingOperationRepository>();
        #endregion
    }
}
