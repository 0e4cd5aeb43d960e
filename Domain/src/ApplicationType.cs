/*
 * Lists application kinds, each with an explicit integer value from 0 through 7.
 */
namespace Domain
{
    public enum ApplicationType
    {
        EasyLexApp = 0,
        VisionTimeApp = 1,
        Native_DallaTec = 2,
        SegreteriaMobile = 3,
        Finance = 4,
        Legal = 5,
        Lawyer = 6,
        dallaTec_Managers = 7
    }
}
