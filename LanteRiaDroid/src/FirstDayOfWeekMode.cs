/*
 * Week-start choices; Sunday and Monday share DayOfWeek's numbers, and Autodetect is -1, which no
 * DayOfWeek uses.
 */
namespace LanteRia.Droid
{
    public enum FirstDayOfWeekMode
    {
        Sunday = 0,
        Monday = 1,
        Autodetect = -1
    }
}
