namespace PeopleCommon.AppData
{
    /// <summary>
    /// Settings of an application kept by SettingsManager
    /// </summary>
    public interface IAppData
    {
        /// <summary>
        /// Name of the application's data folder
        /// </summary>
        string AppName { get; }
    }
}
