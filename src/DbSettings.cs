using System.Configuration;

namespace SimpleDBViewer
{
    /// <summary>
    /// Database settings read from the program's configuration file (App.config).
    /// </summary>
    public static class DbSettings
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["DrivingSchool"].ConnectionString; }
        }
    }
}
