namespace jalriVan.Models
{
    public interface IOpenSettings
    {
        /// <summary>
        /// Opens the system settings for input methods.
        /// </summary>
        void StartInputMethodSettings();
    }
}
