using System;

namespace Core
{
    /// <summary>
    /// Modules a sync run covers; combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum SyncModuleEnum
    {
        Nothing = 0,
        Resources = 0x01,
        SystemTables = 0x02,
        Contacts = 0x04,
        Appointments = 0x08,
        Cases = 0x10,
        CostsWS = 0x20,
        Invoicing = 0x40
    }
}
