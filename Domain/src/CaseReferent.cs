/*
 * Describes a party linked to a case, where the role decides whether it counts as a resource and a
 * positive ContactServerId marks a linked contact.
 */
namespace Domain
{
    public class CaseReferent
    {
        public int Id;

        public string Name;

        public string Description;

        public CaseReferentRole Role;
        public int ContactServerId;
        public bool IsResource
        {
            get { return Role == CaseReferentRole.InternalResource || Role == CaseReferentRole.ExternalResource; }
        }
        public bool HasLinkedContact
        {
            get { return this.ContactServerId > 0; }
        }
    }

    public enum CaseReferentRole
    {
        Part,
        CounterPart,
        InternalResource,
        ExternalResource,
    }
}
