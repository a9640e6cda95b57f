using System;
using Npgsql;

namespace SimpleDBViewer
{
    /// <summary>
    /// Builds the text of the error boxes: what failed, then the reason.
    /// </summary>
    public static class AppError
    {
        public static string ToUserMessage(Exception ex, string message)
        {
            // A PostgreSQL error is shown by its message text, with the detail that names the
            // referencing table or the offending key when the server gives one.
            PostgresException postgresError = ex as PostgresException;
            string reason = postgresError == null
                ? ex.Message
                : postgresError.MessageText + (string.IsNullOrEmpty(postgresError.Detail) ? "" : "\n" + postgresError.Detail);

            return message + "\n\n" + reason;
        }
    }
}
