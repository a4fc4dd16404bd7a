using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace RenvoFen.Class
{
    /// <summary>
    /// The SQLite database of the users and the audit log. The tables and the admin account (Id 1,
    /// every privilege, no password until the first run sets one) are made on the first connection.
    /// </summary>
    public class SQLManager
    {
        public static string DatabaseFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenvoFen", "RenvoFen.db");

        private static string preparedFile;

        private const string Schema = @"
CREATE TABLE IF NOT EXISTS Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Username TEXT NOT NULL UNIQUE,
    Password TEXT,
    Salt TEXT,
    CanView INTEGER NOT NULL DEFAULT 0,
    CanExport INTEGER NOT NULL DEFAULT 0,
    CanDelete INTEGER NOT NULL DEFAULT 0,
    ManageUsers INTEGER NOT NULL DEFAULT 0,
    ViewLogs INTEGER NOT NULL DEFAULT 0,
    ManageSettings INTEGER NOT NULL DEFAULT 0,
    AutoBackup INTEGER NOT NULL DEFAULT 0,
    AutoDelete INTEGER NOT NULL DEFAULT 0,
    BackupPath TEXT);
CREATE TABLE IF NOT EXISTS Logs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DateCreated TEXT NOT NULL,
    UserName TEXT,
    FileName TEXT,
    Operation TEXT);
INSERT OR IGNORE INTO Users (Id, Username, CanView, CanExport, CanDelete, ManageUsers, ViewLogs, ManageSettings)
    VALUES (1, 'admin', 1, 1, 1, 1, 1, 1);";

        /// <summary>
        /// One audit log entry: who did which operation on which file, and when.
        /// </summary>
        public class Logs
        {
            public DateTime DateCreated { get; set; }
            public string UserName { get; set; }
            public string FileName { get; set; }
            public string Operation { get; set; }
        }

        /// <summary>
        /// True once the admin account has a password, that is after the first run.
        /// </summary>
        public static bool CheckInitialPasswordStatus()
        {
            return Query("SELECT Password FROM Users WHERE Id = 1", reader => !reader.IsDBNull(0)).Contains(true);
        }

        public void AddLog(Logs log)
        {
            Execute("INSERT INTO Logs (DateCreated, UserName, FileName, Operation) VALUES (@p0, @p1, @p2, @p3)",
                log.DateCreated, log.UserName, log.FileName, log.Operation);
        }

        /// <summary>
        /// Every entry, newest first.
        /// </summary>
        public List<Logs> GetLogs()
        {
            return Query("SELECT DateCreated, UserName, FileName, Operation FROM Logs ORDER BY DateCreated DESC, Id DESC", reader => new Logs
            {
                DateCreated = reader.GetDateTime(0),
                UserName = reader.IsDBNull(1) ? null : reader.GetString(1),
                FileName = reader.IsDBNull(2) ? null : reader.GetString(2),
                Operation = reader.IsDBNull(3) ? null : reader.GetString(3)
            });
        }

        /// <summary>
        /// Runs a statement whose values are passed as the parameters @p0, @p1, ... and returns the
        /// number of rows it changed.
        /// </summary>
        internal static int Execute(string sql, params object[] values)
        {
            using (var connection = Connect())
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal static List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] values)
        {
            var rows = new List<T>();
            using (var connection = Connect())
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(read(reader));
                }
            }
            return rows;
        }

        private static SqliteConnection Connect()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabaseFile)));
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabaseFile }.ToString());
            connection.Open();
            if (preparedFile != DatabaseFile)
            {
                using (var command = Command(connection, Schema))
                {
                    command.ExecuteNonQuery();
                }
                preparedFile = DatabaseFile;
            }
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
