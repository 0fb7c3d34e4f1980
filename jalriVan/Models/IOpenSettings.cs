namespace jalriVan.Models
{
    public interface IOpenSettings
    {
        /// <summary>
        /// Opens the system settings for the location sources.
        /// </summary>
        void StartLocationSourceSettings();
    }
}
