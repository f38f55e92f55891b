using System;
using System.IO;

namespace PeopleCommon.Utilities
{
    public static class HelperFunctions
    {
        /// <summary>
        /// The application's own folder under the user's application data folder
        /// </summary>
        public static string BuildDataPath(string appName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);
        }
    }
}
