/*
 * Runs UsersManager and SQLManager against a new SQLite file for each test. The constructor points
 * SQLManager.DatabaseFile at that file before any call. A fresh database already holds an admin
 * row with Id 1, whose password is unset until setInitialPassword. AddUser stores a user and reads
 * it back, so ids, salts and hashes come from the database.
 */
using System;
using System.IO;
using RenvoFen.Class;
using RenvoFen.Model;
using Xunit;

namespace RenvoFen.Tests
{
    /// <summary>
    /// Each test works on a database file of its own; they share SQLManager.DatabaseFile, so they
    /// stay in this one class and run one after another.
    /// </summary>
    public class UsersTests
    {
        /// <summary>
        /// xUnit runs the constructor before every test, so no test sees another test's users or
        /// logs.
        /// </summary>
        public UsersTests()
        {
            SQLManager.DatabaseFile = Path.Combine(Media.NewFolder(), "RenvoFen.db");
        }

        private static UserModel AddUser(string username, string password)
        {
            // Only CanView is set, so every other privilege and setting stays at its default of
            // false or null. Reading the user back by name returns the stored Id, Salt and hashed
            // Password.
            Assert.True(UsersManager.addUser(new UserModel { Username = username, Password = password, CanView = true, BackupPath = "videos" }));
            return UsersManager.getUserByUsername(username);
        }

        [Fact]
        public void FirstRunSetsTheAdminPasswordOnce()
        {
            // Before the first password is set, the status is false and admin cannot log in even
            // with an empty password.
            Assert.False(SQLManager.CheckInitialPasswordStatus());
            Assert.Null(UsersManager.doLogin("admin", ""));

            Assert.True(UsersManager.setInitialPassword("secret"));

            Assert.True(SQLManager.CheckInitialPasswordStatus());
            UserModel admin = UsersManager.doLogin("admin", "secret");
            Assert.Equal(1, admin.Id);
            Assert.True(admin.CanView && admin.CanExport && admin.CanDelete && admin.ManageUsers && admin.ViewLogs && admin.ManageSettings);
            Assert.Null(admin.BackupPath);
            Assert.Null(UsersManager.doLogin("admin", "wrong"));
            // A second call returns false, and the next line shows the first password still works.
            Assert.False(UsersManager.setInitialPassword("other"));
            Assert.NotNull(UsersManager.doLogin("admin", "secret"));
        }

        [Fact]
        public void AddedUserIsFoundAndLogsInWithAHashedPassword()
        {
            UserModel user = AddUser("officer", "pass1");

            // The new user's Id must be above 1, because admin holds Id 1.
            Assert.True(user.Id > 1);
            Assert.True(user.CanView);
            Assert.False(user.CanExport);
            Assert.Equal("videos", user.BackupPath);
            // The stored password differs from the plain text, and a salt exists.
            Assert.NotEqual("pass1", user.Password);
            Assert.NotNull(user.Salt);
            Assert.Equal(user.Id, UsersManager.doLogin("officer", "pass1").Id);
            Assert.Null(UsersManager.doLogin("officer", "pass2"));
            Assert.Null(UsersManager.doLogin("nobody", "pass1"));
            Assert.Null(UsersManager.getUserByUsername("nobody"));
            // The list holds the admin row and then the added user, in that order.
            Assert.Equal(new[] { "admin", "officer" }, UsersManager.getUsers().ConvertAll(u => u.Username));
        }

        [Fact]
        public void EditKeepsThePasswordWhenNoneIsGivenAndReplacesItOtherwise()
        {
            UserModel user = AddUser("officer", "pass1");

            // NewModel carries no Password, so the old one is kept, but its privileges replace the
            // old ones. CanView, left false here, turns off, as the next lines show.
            Assert.True(UsersManager.updateUser(new EditUserWorkerArgs { OldModel = user, NewModel = new UserModel { Username = "sergeant", CanExport = true } }));
            Assert.Null(UsersManager.getUserByUsername("officer"));
            UserModel edited = UsersManager.doLogin("sergeant", "pass1");
            Assert.True(edited.CanExport);
            Assert.False(edited.CanView);

            // A non-null password replaces the old one, so the old password stops working.
            Assert.True(UsersManager.updateUser(new EditUserWorkerArgs { OldModel = edited, NewModel = new UserModel { Username = "sergeant", Password = "pass2" } }));
            Assert.Null(UsersManager.doLogin("sergeant", "pass1"));
            Assert.NotNull(UsersManager.doLogin("sergeant", "pass2"));
        }

        [Fact]
        public void PrivilegesAndSettingsUpdatesPersistForThatUserOnly()
        {
            UserModel user = AddUser("officer", "pass1");

            // Each call changes one column for one id. AutoDelete is never set and must stay
            // false.
            UsersManager.updateCanDelete(user.Id, true);
            UsersManager.updateAutoBackup(user.Id, true);
            UsersManager.updateBackupPath(user.Id, "elsewhere");
            UsersManager.updateCanView(user.Id, false);

            UserModel stored = UsersManager.getUserByUsername("officer");
            Assert.True(stored.CanDelete && stored.AutoBackup);
            Assert.False(stored.CanView || stored.AutoDelete);
            Assert.Equal("elsewhere", stored.BackupPath);
            // Admin's BackupPath is still null, so the updates touched no other row.
            Assert.Null(UsersManager.getUserByUsername("admin").BackupPath);
        }

        [Fact]
        public void DeleteRemovesTheUserAndReportsWhenNothingWasDeleted()
        {
            UserModel user = AddUser("officer", "pass1");

            Assert.True(UsersManager.deleteUser(user.Id));
            Assert.Null(UsersManager.getUserByUsername("officer"));
            // Deleting an id that no longer exists returns false because no row was removed.
            Assert.False(UsersManager.deleteUser(user.Id));
        }

        [Fact]
        public void LogsReadBackNewestFirst()
        {
            var sqlManager = new SQLManager();
            var older = new SQLManager.Logs { DateCreated = new DateTime(2026, 1, 2, 3, 4, 5), UserName = "admin", FileName = "a.mp4", Operation = "Backup" };
            var newer = new SQLManager.Logs { DateCreated = new DateTime(2026, 2, 1, 0, 0, 0), UserName = "officer", FileName = "b.mp4", Operation = "Export" };
            // A fresh database has no log entries.
            Assert.Empty(sqlManager.GetLogs());

            sqlManager.AddLog(older);
            sqlManager.AddLog(newer);

            var logs = sqlManager.GetLogs();
            Assert.Equal(2, logs.Count);
            // The older entry was added first but is read back second, so GetLogs orders by date,
            // newest first, not by insertion.
            Assert.Equal(newer.DateCreated, logs[0].DateCreated);
            Assert.Equal(("officer", "b.mp4", "Export"), (logs[0].UserName, logs[0].FileName, logs[0].Operation));
            Assert.Equal(older.DateCreated, logs[1].DateCreated);
        }
    }
}
