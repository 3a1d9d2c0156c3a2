using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using EasyClassServer;
using Xunit;

namespace EasyClassServer.Tests
{
    public class TeacherAccountTests
    {
        /// <summary>
        /// Opens its own connection to check what the tunnel wrote. Rows are ordered by name.
        /// </summary>
        static List<string[]> ReadTeachers(string dbFile)
        {
            var rows = new List<string[]>();
            using (var db = new SQLiteConnection(string.Format("Data Source = {0}; Version = 3;", dbFile)))
            {
                db.Open();
                using (var reader = new SQLiteCommand("select uniqueId, name, password from teachers order by name", db).ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
                }
            }
            return rows;
        }

        [Fact]
        public void RosterChangesAreStoredInTheTeachersTable()
        {
            string dbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var tunnel = DatabaseTunnel.CreateLocalDatabaseTunnel(dbFile);
            // The roster is shared. The subscription is undone in finally so later tests do not
            // write to a deleted file.
            TeacherRoster.Inst.RosterChanged += tunnel.OnTeacherRosterChanged;
            try
            {
                var t = new Teacher(Guid.NewGuid().ToString(), "wang", "123");
                TeacherRoster.Inst.Append(t);
                // Append writes the row at once.
                Assert.Equal(new[] { new[] { t.Id, "wang", "123" } }, ReadTeachers(dbFile));

                t.Name = "li";
                t.Password = "456";
                // Property edits on a rostered teacher reach the table without an explicit save.
                Assert.Equal(new[] { new[] { t.Id, "li", "456" } }, ReadTeachers(dbFile));

                // Appending under a known Id replaces the object: the old one's edits no longer
                // reach the table, and the new one appended twice reports each edit once.
                var t2 = new Teacher(t.Id, "li", "456");
                TeacherRoster.Inst.Append(t2);
                TeacherRoster.Inst.Append(t2);
                t.Name = "zhou";
                Assert.Equal(new[] { new[] { t.Id, "li", "456" } }, ReadTeachers(dbFile));
                int updates = 0;
                TeacherRoster.TeacherRosterChangedDelegate count = (x, ev) => updates++;
                TeacherRoster.Inst.RosterChanged += count;
                t2.Name = "sun";
                TeacherRoster.Inst.RosterChanged -= count;
                Assert.Equal(1, updates);

                // Removing through the replaced object still clears the row, since t and t2 share
                // an Id.
                TeacherRoster.Inst.Remove(t);
                Assert.Empty(ReadTeachers(dbFile));

                // A removed teacher's later edits no longer reach the table.
                t2.Name = "zhao";
                Assert.Empty(ReadTeachers(dbFile));
            }
            finally
            {
                TeacherRoster.Inst.RosterChanged -= tunnel.OnTeacherRosterChanged;
                tunnel.Close();
                // Pooled connections keep the file open. Clearing them lets File.Delete succeed.
                SQLiteConnection.ClearAllPools();
                File.Delete(dbFile);
            }
        }
    }
}
