/*
 * Two lifetimes: a new instance each time, or one shared instance.
 */
namespace Core
{
    public enum LifeStyles
    {
        Transient,
        Singleton
    }
}
