namespace Melravik.Environment.Services
{
    public interface IOptionsPage
    {
        string Name { get; }
        UiString DisplayName { get; }

        /// <summary>
        /// Applies the page's choices.
        /// </summary>
        void Commit();
    }
}
