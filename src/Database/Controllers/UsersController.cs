using Microsoft.Data.Sqlite;
using System;

namespace Step.Database.Controllers
{
    /// <summary>
    /// Local users of Step, kept in the Users table of the SQLite file Step.db in the working
    /// directory.
    /// </summary>
    public class UsersController
    {
        /// <summary>
        /// Adds a user that comes from TALDAREN Connect; the Users table is created when absent.
        /// </summary>
        public void CreateTALDARENConnectUser(string username, string password, string nome, string cognome, string language,
            string email, string userId, bool isAdmin)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=Step.db"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText =
                    "CREATE TABLE IF NOT EXISTS Users (Username TEXT, Password TEXT, Nome TEXT, Cognome TEXT, Language TEXT, Email TEXT, UserId TEXT, IsAdmin INTEGER);" +
                    "INSERT INTO Users (Username, Password, Nome, Cognome, Language, Email, UserId, IsAdmin) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7);";
                object[] values = { username, password, nome, cognome, language, email, userId, isAdmin };
                for (int i = 0; i < values.Length; ++i)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }
    }
}
