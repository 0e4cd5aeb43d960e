namespace Domain
{
    public enum ApplicationType
    {
        EasyLexApp = 0,
        VisionTimeApp = 1,
        SegreteriaMobile = 2
    }
}
