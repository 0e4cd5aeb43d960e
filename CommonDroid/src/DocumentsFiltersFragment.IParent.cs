namespace CommonDroid
{
    public partial class DocumentsFiltersFragment
    {
        /// <summary>
        /// The host of the filters; the filters write to the shared document filter and call
        /// nothing on it.
        /// </summary>
        public interface IParent
        {
        }
    }
}
