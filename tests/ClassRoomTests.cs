using System;
using System.IO;
using System.Linq;
using EasyClassServer;
using Xunit;

namespace EasyClassServer.Tests
{
    public class ClassRoomTests
    {
        [Fact]
        public void ClassesAreCreatedRenamedListedAndRemoved()
        {
            // A new file per run, so each run starts from an empty database.
            string dbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var tunnel = DatabaseTunnel.CreateLocalDatabaseTunnel(dbFile);
            try
            {
                ClassRoom a = tunnel.CreateClassRoom();
                ClassRoom b = tunnel.CreateClassRoom();
                Assert.NotEqual(a.Id, b.Id);
                Assert.Equal(Properties.Resources.Global_NewClass, tunnel.QueryClassName(a.Id));

                a.Name = "三年二班";
                tunnel.OnClassRoomChanged(a);
                Assert.Equal("三年二班", tunnel.QueryClassName(a.Id));
                // The public class is present without being created.
                Assert.Equal(DatabaseTunnel.publicClassName, tunnel.QueryClassName(DatabaseTunnel.publicClassId));

                var rooms = tunnel.GetClassRooms();
                // The public class always comes first. The order of the rest is not fixed, hence
                // the sorted comparison.
                Assert.Equal(DatabaseTunnel.publicClassId, rooms[0].Id);
                Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), rooms.Skip(1).Select(r => r.Id).OrderBy(x => x));

                tunnel.RemoveClassRoom(a.Id);
                // A removed class reads back as an empty name rather than failing.
                Assert.Equal("", tunnel.QueryClassName(a.Id));
                Assert.Equal(Properties.Resources.Global_NewClass, tunnel.QueryClassName(b.Id));
                Assert.Equal(new[] { DatabaseTunnel.publicClassId, b.Id }, tunnel.GetClassRooms().Select(r => r.Id));
            }
            finally
            {
                tunnel.Close();
                // Pooled connections keep the file open. Clearing them lets File.Delete succeed.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                File.Delete(dbFile);
            }
        }
    }
}
