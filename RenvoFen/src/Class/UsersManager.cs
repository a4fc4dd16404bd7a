/*
 * Reads and writes the Users table through SQLManager's Query and Execute, which bind the passed
 * values as @p0, @p1 and so on, in the order given. Rows are turned into UserModel objects by
 * readUser, which reads by the column order of Columns, so the two must list the columns alike.
 * Passwords go through hashPassword: addUser, updateUser and setInitialPassword draw a fresh
 * random salt, while doLogin hashes the typed password again with the stored salt and compares the
 * Base64 text. The write methods report success by how many rows changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using RenvoFen.Model;

namespace RenvoFen.Class
{
    /// <summary>
    /// The user accounts in the database. Passwords are stored only as a salted PBKDF2 hash.
    /// </summary>
    public static class UsersManager
    {
        /// <summary>
        /// The order matters because readUser reads by index: Id is 0, Password 2, Salt 3 and
        /// BackupPath 12. Adding or moving a column here needs the same change in readUser.
        /// </summary>
        private const string Columns = "Id, Username, Password, Salt, CanView, CanExport, CanDelete, ManageUsers, ViewLogs, ManageSettings, AutoBackup, AutoDelete, BackupPath";

        public static List<UserModel> getUsers()
        {
            // Ordering by Id puts the admin row (Id 1) first while it exists.
            return SQLManager.Query("SELECT " + Columns + " FROM Users ORDER BY Id", readUser);
        }

        /// <summary>
        /// The account with this name, or null.
        /// </summary>
        public static UserModel getUserByUsername(string username)
        {
            // Username is UNIQUE in the schema, so at most one row matches; FirstOrDefault gives
            // null when none does.
            return SQLManager.Query("SELECT " + Columns + " FROM Users WHERE Username = @p0", readUser, username).FirstOrDefault();
        }

        public static bool addUser(UserModel user)
        {
            // A null salt makes hashPassword draw a new random one, which is stored beside the
            // hash in the same row.
            HashSalt hash = hashPassword(user.Password, null);
            // The parameters are positional: @p0 is Username, @p1 the hash, @p2 the salt, and so
            // on up to @p11 for BackupPath. A Username that is already taken breaks the UNIQUE
            // constraint, and SQLite then raises an exception instead of returning 0.
            return SQLManager.Execute("INSERT INTO Users (Username, Password, Salt, CanView, CanExport, CanDelete, ManageUsers, ViewLogs, ManageSettings, AutoBackup, AutoDelete, BackupPath) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                user.Username, hash.Hash, hash.Salt, user.CanView, user.CanExport, user.CanDelete, user.ManageUsers, user.ViewLogs, user.ManageSettings,
                user.AutoBackup, user.AutoDelete, user.BackupPath) == 1;
        }

        /// <summary>
        /// Saves the new name and privileges of OldModel's account; a null NewModel.Password keeps the
        /// stored password.
        /// </summary>
        public static bool updateUser(EditUserWorkerArgs args)
        {
            UserModel user = args.NewModel;
            // Both branches share this head with @p0 to @p6, so the Id becomes @p7 when the
            // password is kept and @p9 when a new hash and salt are added. The row is found by
            // OldModel's Id, while every value comes from NewModel.
            string sql = "UPDATE Users SET Username = @p0, CanView = @p1, CanExport = @p2, CanDelete = @p3, ManageUsers = @p4, ViewLogs = @p5, ManageSettings = @p6";
            if (user.Password == null)
            {
                return SQLManager.Execute(sql + " WHERE Id = @p7",
                    user.Username, user.CanView, user.CanExport, user.CanDelete, user.ManageUsers, user.ViewLogs, user.ManageSettings, args.OldModel.Id) == 1;
            }
            // A new password also gets a new salt, so both columns are replaced together.
            HashSalt hash = hashPassword(user.Password, null);
            return SQLManager.Execute(sql + ", Password = @p7, Salt = @p8 WHERE Id = @p9",
                user.Username, user.CanView, user.CanExport, user.CanDelete, user.ManageUsers, user.ViewLogs, user.ManageSettings, hash.Hash, hash.Salt, args.OldModel.Id) == 1;
        }

        /// <summary>
        /// False when no account had this Id.
        /// </summary>
        public static bool deleteUser(int id)
        {
            // Id is the primary key, so this deletes either no row or one.
            return SQLManager.Execute("DELETE FROM Users WHERE Id = @p0", id) > 0;
        }

        /// <summary>
        /// The account when the password is its own, else null.
        /// </summary>
        public static UserModel doLogin(string username, string password)
        {
            UserModel user = getUserByUsername(username);
            // The admin has a null Password before the first run, so it can't log in until
            // setInitialPassword has run. Otherwise the typed password is hashed with the
            // account's stored salt, and equal Base64 strings mean the same 32-byte key.
            if (user == null || user.Password == null || hashPassword(password, user.Salt).Hash != user.Password)
            {
                return null;
            }
            return user;
        }

        /// <summary>
        /// Gives the admin account its first password; false once it has one.
        /// </summary>
        public static bool setInitialPassword(string password)
        {
            HashSalt hash = hashPassword(password, null);
            // The Password IS NULL condition makes this a one-time step: once the admin has a
            // password, no row matches and false is returned with nothing changed.
            return SQLManager.Execute("UPDATE Users SET Password = @p0, Salt = @p1 WHERE Id = 1 AND Password IS NULL", hash.Hash, hash.Salt) == 1;
        }

        /// <summary>
        /// Each of these setters writes one column of one account. It returns true when exactly one
        /// row changed, so an unknown Id gives false.
        /// </summary>
        public static bool updateManageSettings(int id, bool value) { return update(id, "ManageSettings", value); }
        public static bool updateCanView(int id, bool value) { return update(id, "CanView", value); }
        public static bool updateCanExport(int id, bool value) { return update(id, "CanExport", value); }
        public static bool updateCanDelete(int id, bool value) { return update(id, "CanDelete", value); }
        public static bool updateManageUsers(int id, bool value) { return update(id, "ManageUsers", value); }
        public static bool updateViewLogs(int id, bool value) { return update(id, "ViewLogs", value); }
        public static bool updateAutoBackup(int id, bool value) { return update(id, "AutoBackup", value); }
        public static bool updateAutoDelete(int id, bool value) { return update(id, "AutoDelete", value); }
        public static bool updateBackupPath(int id, string backupPath) { return update(id, "BackupPath", backupPath); }

        /// <summary>
        /// The column name is always one of this class's constants; only the values are parameters.
        /// </summary>
        private static bool update(int id, string column, object value)
        {
            // Execute gets the value and then the id, so @p0 is the new value and @p1 the Id. A
            // bool is stored as the integer 0 or 1, which readUser reads back with GetBoolean.
            return SQLManager.Execute("UPDATE Users SET " + column + " = @p0 WHERE Id = @p1", value, id) == 1;
        }

        /// <summary>
        /// Hashes the password with the given salt, or with a new random one when salt is null.
        /// </summary>
        private static HashSalt hashPassword(string password, string salt)
        {
            // These 16 random bytes are used when no salt is given. A stored salt is decoded from
            // Base64 instead, and the decoded array replaces this one.
            byte[] saltBytes = new byte[16];
            if (salt == null)
            {
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(saltBytes);
                }
            }
            else
            {
                saltBytes = Convert.FromBase64String(salt);
            }
            // PBKDF2 with HMAC-SHA256 and 10000 iterations. The same password, salt and count
            // always give the same 32 bytes, which is what doLogin relies on.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, saltBytes, 10000, HashAlgorithmName.SHA256))
            {
                // Both values are returned as Base64: the 32-byte hash becomes 44 characters and a
                // 16-byte salt 24.
                return new HashSalt { Hash = Convert.ToBase64String(pbkdf2.GetBytes(32)), Salt = Convert.ToBase64String(saltBytes) };
            }
        }

        /// <summary>
        /// Indexes follow Columns. Password, Salt and BackupPath may be NULL and map to null. The
        /// privilege columns are NOT NULL DEFAULT 0, so GetBoolean never meets a NULL there.
        /// </summary>
        private static UserModel readUser(SqliteDataReader reader)
        {
            return new UserModel
            {
                Id = reader.GetInt32(0),
                Username = reader.GetString(1),
                Password = reader.IsDBNull(2) ? null : reader.GetString(2),
                Salt = reader.IsDBNull(3) ? null : reader.GetString(3),
                CanView = reader.GetBoolean(4),
                CanExport = reader.GetBoolean(5),
                CanDelete = reader.GetBoolean(6),
                ManageUsers = reader.GetBoolean(7),
                ViewLogs = reader.GetBoolean(8),
                ManageSettings = reader.GetBoolean(9),
                AutoBackup = reader.GetBoolean(10),
                AutoDelete = reader.GetBoolean(11),
                BackupPath = reader.IsDBNull(12) ? null : reader.GetString(12)
            };
        }
    }
}
