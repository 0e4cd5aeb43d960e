/*
 * Registers the three server modules with the Injector as singletons; this must run before any of
 * them is resolved, as AppointmentService does.
 */
namespace Core
{
    public static class Modules
    {
        public static void RegisterModules()
        {
            Injector.Register<CasesModule>(() => new CasesModule(), LifeStyles.Singleton);
            Injector.Register<CaseModule>(() => new CaseModule(), LifeStyles.Singleton);
            Injector.Register<AppointmentModule>(() => new AppointmentModule(), LifeStyles.Singleton);
        }
    }
}
