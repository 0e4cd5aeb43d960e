/*
 * Mutable holder for two values, used in CaseService for a category code and its description.
 */
namespace Core.Utils
{
  public sealed class Pair<F,S>
  {
      public F First { get; set; }
      public S Second {get; set; } 
  }
}
