using System;
using Npgsql;

namespace SimpleDBViewer
{
    /// <summary>
    /// Carries the signed-in login to the database, so that the audit log shows who made a change.
    /// </summary>
    public static class DbAppContext
    {
        public static void Apply(NpgsqlConnection connection)
        {
            string login = UserSession.IsLoggedIn ? UserSession.CurrentUser.Login : "";
            using (NpgsqlCommand command = new NpgsqlCommand("select set_config('app.current_login', @login, false);", connection))
            {
                command.Parameters.AddWithValue("@login", login);
                command.ExecuteNonQuery();
            }
        }

        public static void MarkLatestAuditLogin(NpgsqlConnection connection, string tableName, object key)
        {
            // The login is the one that Apply put on this connection. A null key marks the newest
            // entry of the table, which is the insert just made on this connection.
            using (NpgsqlCommand command = new NpgsqlCommand(@"
                update dorritia_vs.audit_log
                set changed_by = nullif(current_setting('app.current_login', true), '')
                where log_id = (
                    select max(log_id)
                    from dorritia_vs.audit_log
                    where table_name = @table_name
                      and (cast(@record_id as integer) is null or record_id = cast(@record_id as integer)));", connection))
            {
                command.Parameters.AddWithValue("@table_name", tableName);
                command.Parameters.AddWithValue("@record_id", key ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }
    }
}
