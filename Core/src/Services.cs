/*
 * Registers the services with the injector. AppointmentService is shared as a single instance,
 * while each resolve of the others gets fresh state.
 */
using Core.Repository;

namespace Core
{
	public static class Services
    {
		public static void RegisterServices()
		{
			Injector.Register<CasesService>(LifeStyles.Transient);
			Injector.Register<CaseService>(LifeStyles.Transient);
			Injector.Register<AppointmentService>(LifeStyles.Singleton);
			Injector.Register<TimesheetService>(LifeStyles.Transient);
			Injector.Register<AppointmentCostService>(LifeStyles.Transient);
		}
	}
}
