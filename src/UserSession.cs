namespace SimpleDBViewer
{
    /// <summary>
    /// The account signed in to the program, set by LoginForm.
    /// </summary>
    public static class UserSession
    {
        public static AppUser CurrentUser { get; set; }

        public static bool IsLoggedIn
        {
            get { return CurrentUser != null; }
        }

        public static bool IsAdmin
        {
            get { return IsLoggedIn && CurrentUser.Role == "admin"; }
        }

        public static void Logout()
        {
            CurrentUser = null;
        }
    }

    /// <summary>
    /// A row of dorritia_vs.app_users. DriverId links a "user" account to its driver.
    /// </summary>
    public class AppUser
    {
        public int UserId { get; set; }
        public string Login { get; set; }
        public string Role { get; set; }
        public int? DriverId { get; set; }
    }
}
