using System;

namespace WelleLia.FileControl
{
    public static class FilePath
    {
        static FilePath()
        {
            ProgramFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            UserData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CubeBrowser\";
        }

        /// <summary>
        /// The running program's folder, without a trailing separator
        /// </summary>
        public static string ProgramFolder { get; set; }

        /// <summary>
        /// This program's folder under the user's application data, ending in a separator
        /// </summary>
        public static string UserData { get; set; }
    }
}
