/*
 * Stores the classroom server's students, classrooms, teachers and groups in a local SQLite file
 * and rebuilds in-memory objects from it. The constructor opens one connection and creates the
 * four tables, and that connection stays open until Close. Every statement goes through
 * CreateSQLCommand, which binds positional arguments as @p0, @p1 and so on. ExecuteSQLCommand
 * turns any failure into a false result that callers ignore. The On… handlers copy roster, group,
 * teacher and classroom changes into the tables, and OnGroupChanged also pushes group chat data to
 * online students. TeacherLogin fills TeacherAvailableClasses, which GetClassRooms,
 * CreateClassRoom and RemoveClassRoom then read or keep in step.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using System.Data.SQLite;
using EasyClassServer.Properties;
using System.ComponentModel;

///
/// 数据存储在本地数据库中（文件系统）。
/// 使用SQLite（https://www.sqlite.org/），不依赖于其他数据库系统（如mysql，sql server）。
namespace EasyClassServer
{
    /// <summary>
    /// Implements DatabaseTunnel on one long-lived SQLiteConnection that every method shares.
    /// </summary>
    public sealed class LocalDatabaseTunnel : DatabaseTunnel
    {
        /// 数据库连接
        private SQLiteConnection _db = null;

        /// <summary>
        /// Opens the file named by dbfile and makes sure the schema exists; an open failure is not
        /// caught here and leaves the constructor with an exception.
        /// </summary>
        public LocalDatabaseTunnel(string dbfile)
        {
            // Version 3 selects the SQLite 3 file format in the connection string.
            _db = new SQLiteConnection(string.Format("Data Source = {0}; Version = 3;", dbfile));
            // The connection must be open before the table-creation commands below can run.
            _db.Open();

            /// 初始化数据库表格
            ExecuteSQLCommand("create table if not exists students(uniqueId varchar(64), name varchar(64), class varchar(64), groupId int, photo text, score int, extra text, UNIQUE(uniqueId))");
            // The UNIQUE constraint on uniqueId makes a second insert of the same id fail, and
            // ExecuteSQLCommand then returns false.
            ExecuteSQLCommand("create table if not exists classrooms(uniqueId varchar(64), name varchar(64), UNIQUE(uniqueId))");
            // Teachers log in by name, so name is the lookup key in TeacherLogin, while uniqueId
            // is what updates and deletes match on.
            ExecuteSQLCommand("create table if not exists teachers(uniqueId varchar(64), name varchar(64), password varchar(16), photo text, extra text, lastLogin text, UNIQUE(uniqueId))");
            // groupId is the only key for groups, and it matches the numeric Group value on
            // students.
            ExecuteSQLCommand("create table if not exists groups(groupId int, name varchar(64), leader varchar(64), UNIQUE(groupId))");
        }

        /// 辅助函数 创建带参数的命令，参数依次绑定为 @p0, @p1, ...
        private SQLiteCommand CreateSQLCommand(string sql, params object[] args)
        {
            // Each call builds a new command on the shared connection.
            var command = new SQLiteCommand(sql, _db);
            // A null args array binds nothing, so the SQL must not contain placeholders in that
            // case.
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Parameters are named by position. For example, args ("Li", null) bind @p0 =
                    // "Li" and @p1 = "", because null values are stored as empty strings, not as
                    // NULL.
                    command.Parameters.AddWithValue("@p" + i, args[i] ?? "");
                }
            }
            return command;
        }

        /// <summary>
        /// Runs a statement that returns no rows. It gives true on success and false on any
        /// exception, including constraint violations such as a duplicate uniqueId.
        /// </summary>
        private bool ExecuteSQLCommand(string sql, params object[] args)
        {
            try
            {
                CreateSQLCommand(sql, args).ExecuteNonQuery();
                return true;
            }
            catch
            {
                // The exception is dropped without logging, so failed writes leave no trace.
                return false;
            }
        }

        /// 辅助函数 获取字符串值
        private string GetStringValue(SQLiteDataReader reader, string keyName, string defaultValue = "")
        {
            try
            {
                // A NULL column gives an empty string, because DBNull.ToString() returns "". The
                // defaultValue is used only when the read throws, for example for a missing
                // column.
                return reader[keyName].ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// 辅助函数 获取整数值
        private int GetIntValue(SQLiteDataReader reader, string keyName, int defaultValue = 0)
        {
            try
            {
                // This is a direct unboxing cast, so it succeeds only when the stored object is
                // exactly an int; any exception returns defaultValue.
                return (int)reader[keyName];
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Checks the name and password against the teachers table, then loads every classroom into
        /// TeacherAvailableClasses. On success it stamps lastLogin. Any exception is logged and the
        /// result is false.
        /// </summary>
        public override bool TeacherLogin(string name, string password)
        {
            try
            {
                bool ret = false;

                /// 登录
                var reader = CreateSQLCommand("select * from teachers where name=@p0", name)
                    .ExecuteReader();
                // Several teachers may share a name; the first row whose password matches wins and
                // sets TeacherName and TeacherId.
                while (reader.Read())
                {
                    // A NULL password makes this cast throw, which ends in the catch and returns
                    // false.
                    if (password == (string)reader["password"])
                    {
                        TeacherName = name;
                        TeacherId = (string)reader["uniqueId"];
                        ret = true;
                        break;
                    }
                }
                // The reader is closed before the next query is issued on the same connection.
                reader.Close();

                /// 获取教室列表
                reader = new SQLiteCommand(
                   "select * from classrooms", _db)
                   .ExecuteReader();
                // Classrooms are loaded even when the password did not match, and none are
                // filtered by teacher.
                while (reader.Read())
                {
                    string uuid = (string)reader["uniqueId"];
                    string n = (string)reader["name"];
                    ClassRoom r = new ClassRoom(uuid, n);
                    // Entries are keyed by uniqueId, so logging in again overwrites existing
                    // entries instead of adding duplicates.
                    TeacherAvailableClasses[uuid] = r;
                }
                reader.Close();

                /// 更新上次登录时间
                if (ret)
                    ExecuteSQLCommand("update teachers set lastLogin=@p0 where uniqueId=@p1", DateTime.Now.ToString(), TeacherId);

                // Only a matching password returns true; an unknown name or a wrong password
                // returns false.
                return ret;

            }
            catch (Exception e)
            {
                // Database errors are logged as warnings and reported as a failed login.
                App.log.Warn(e);
                return false;
            }
        }

        public override void Close()
        {
            // Every later command needs the connection, so no other method should be called after
            // this.
            _db.Close();
        }

        public override List<Student> GetStudents(string classId)
        {
            List<Student> ret = new List<Student>();

            // The public class is never stored, so it returns an empty list without a query.
            if (classId == DatabaseTunnel.publicClassId)
            {
                // 公共班级中没有学生存储
                return ret;
            }

            try
            {
                /// 查询学生
                var reader = CreateSQLCommand("select * from students where class=@p0", classId)
                    .ExecuteReader();
                while (reader.Read())
                {
                    // uniqueId is read directly; a NULL gives "" through DBNull.ToString().
                    string id = reader["uniqueId"].ToString();
                    // As GetStringValue shows, "学生" appears only if the read throws; a NULL name
                    // becomes "".
                    string name = GetStringValue(reader, "name", "学生");
                    int group = GetIntValue(reader, "groupId", 0);
                    string photo = GetStringValue(reader, "photo", "");
                    int score = GetIntValue(reader, "score", 0);

                    /// 创建学生对象，读取基本信息
                    Student stu = new Student(id, false);
                    stu.Name = name;
                    stu.Group = group;
                    stu.PhotoUrl = photo;
                    // The extra column is not read into the Student.
                    stu.Score = score;

                    /// 添加学生到列表
                    ret.Add(stu);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                // On failure, the students read before the error are still returned.
                App.log.Warn("GetStudents Failed: " + e);
            }

            return ret;
        }

        public override List<ClassRoom> GetClassRooms()
        {
            List<ClassRoom> ret = new List<ClassRoom>();
            // The public class always comes first, followed by the classes loaded at login or
            // created since.
            ret.Add(new ClassRoom(DatabaseTunnel.publicClassId, DatabaseTunnel.publicClassName));

            /// 获取教室列表
            foreach (ClassRoom c in TeacherAvailableClasses.Values) {
                ret.Add(c);
            }

            return ret;
        }

        /// <summary>
        /// Writes the sender's current Name back to the row that has its Id.
        /// </summary>
        private void ClassRoom_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // 修改了Name属性
            ClassRoom cr = sender as ClassRoom;
            ExecuteSQLCommand("update classrooms set name=@p0 where uniqueId=@p1", cr.Name, cr.Id);
        }

        /// <summary>
        /// Persists only the Name; the classroom Id is the key.
        /// </summary>
        public override void OnClassRoomChanged(ClassRoom cr)
        {
            ExecuteSQLCommand("update classrooms set name=@p0 where uniqueId=@p1", cr.Name, cr.Id);
        }

        public override void OnStudentRosterChanged(object sender, RosterChangedEventArgs e)
        {
            /// 直接从数据库加载的学生，此时已经存储于数据库中
            if (e.loadFromDatabase)
            {
                // These students came from GetStudents, so inserting them again would only hit the
                // UNIQUE constraint.
                return;
            }

            switch (e.EventType)
            {
                case RosterChangedEventType.Roster_Add:
                    {
                        // The check uses this tunnel's ClassId, while the inserted class column
                        // comes from the student's own ClassId.
                        if (ClassId != DatabaseTunnel.publicClassId)
                        {
                            // 新增学生，当前班级不为公共班级时才保存至数据库中
                            ExecuteSQLCommand("insert into students(uniqueId, name, class, groupId, photo, score) values(@p0, @p1, @p2, @p3, @p4, @p5)", 
                                e.EventStudent.Id, e.EventStudent.Name, e.EventStudent.ClassId, e.EventStudent.Group, e.EventStudent.PhotoUrl, e.EventStudent.Score);
                        }

                        break;
                    }
                // Deletion is by uniqueId alone, whichever class the student belongs to.
                case RosterChangedEventType.Roster_Remove:
                    // 删除了学生，需要从数据库中删除
                    ExecuteSQLCommand("delete from students where uniqueId=@p0", e.EventStudent.Id);
                    break;
                // Only the Name, Score and Group properties are persisted; any other property name
                // changes nothing in the database.
                case RosterChangedEventType.Roster_Update:
                    // 修改了学生数据
                    if (e.PropertyName == "Name")
                    {
                        // 修改了姓名
                        ExecuteSQLCommand("update students set name=@p0 where uniqueId=@p1", e.EventStudent.Name, e.EventStudent.Id);

                    }else if(e.PropertyName == "Score"){
                        // 修改了得分
                        ExecuteSQLCommand("update students set score=@p0 where uniqueId=@p1", e.EventStudent.Score, e.EventStudent.Id);

                    }else if(e.PropertyName == "Group"){
                        // 修改了分组
                        ExecuteSQLCommand("update students set groupId=@p0 where uniqueId=@p1", e.EventStudent.Group, e.EventStudent.Id);
                    }
                    break;
                default:
                    break;
            }
        }

        public override void OnGroupChanged(int groupId, StudentGroup group, GroupEventType type, string propertyName, string stuId)
        {
            switch (type)
            {
                // The leader column stays NULL until a LeaderChanged event. Reusing an existing
                // groupId fails on the UNIQUE constraint and leaves the old row.
                case GroupEventType.Group_Append:
                    // 新建分组
                    ExecuteSQLCommand("insert into groups(groupId, name) values(@p0, @p1)", groupId, group.GroupName);
                    break;
                case GroupEventType.Group_LeaderChanged:
                    // 修改分组组长
                    ExecuteSQLCommand("update groups set leader=@p0 where groupId=@p1", group.Leader, groupId);
                    break;
                case GroupEventType.Group_NameChanged:
                    // 修改分组名称
                    ExecuteSQLCommand("update groups set name=@p0 where groupId=@p1", group.GroupName, groupId);
                    break;
                case GroupEventType.Group_Removed:
                    // 删除分组
                    ExecuteSQLCommand(string.Format("delete from groups where groupId={0}", groupId));
                    break;
                case GroupEventType.Group_Clear:
                    // 清空分组列表
                    ExecuteSQLCommand("delete from groups");
                    break;
                default:
                    break;
            }

            /// 向所有在线的终端发送组信息更新
            /// 组类型改变(添加，删除组，修改组长，修改组名)
            foreach (Student stu in StudentRoster.Inst.OnlineRoster)
            {
                // The broadcast runs after every event type, including ones that wrote nothing.
                int currGroup = stu.Group;
                // Group 0 means no group, and its members get an empty payload.
                if (currGroup == 0)
                {
                    // 向0组成员发送信息
                    NetServer.Inst.Send(stu.Id, "com.ixroria.smartclass.msg.MsgChatRoom",
                            new JObject());
                }
                else
                {
                    /// 查找组
                    StudentGroup g = GroupList.Inst[currGroup];
                    // Students whose group is not found in GroupList receive nothing.
                    if (g != null)
                    {
                        JObject args = new JObject();
                        args["roomId"] = g.GroupId.ToString();
                        args["roomName"] = g.GroupName;

                        /// 组成员数组
                        JArray members = new JArray();
                        // Each member is looked up in the roster by id to get the name and photo
                        // sent to the client.
                        foreach (string memberId in g.Member)
                        {
                            Student st = StudentRoster.Inst[memberId];
                            JObject m = new JObject();
                            m["id"] = st.Id;
                            m["name"] = st.Name;
                            if (st.PhotoUrl != null)
                            {
                                // 头像
                                String photoUrl = ValvoroUtil.LocalFileToHttpUrl(st.PhotoUrl);
                                // The photo key is added only when the local photo path converts
                                // to a URL; otherwise the entry has just id and name.
                                if (photoUrl != null)
                                {
                                    m["photo"] = photoUrl;
                                }
                            }
                            members.Add(m);
                        }

                        // The teacher is always added as the last member, under the literal id
                        // "teacherId".
                        JObject mem = new JObject();
                        mem["id"] = "teacherId";
                        mem["name"] = DatabaseTunnel.DataBaseInst.TeacherName;
                        members.Add(mem);
                        args["members"] = members;


                        // The same message name is used as for group 0, but here it carries
                        // roomId, roomName and members.
                        NetServer.Inst.Send(stu.Id, "com.ixroria.smartclass.msg.MsgChatRoom", args);
                    }
                }
            }
        }

        public override string QueryClassName(string classId)
        {
            // The public class name is a constant and needs no query.
            if (classId == DatabaseTunnel.publicClassId)
            {
                return DatabaseTunnel.publicClassName;
            }

            string ret = "";
            try
            {
                var reader = CreateSQLCommand("select * from classrooms where uniqueId=@p0", classId)
                    .ExecuteReader();
                // uniqueId is unique, so at most one row is read; an unknown id leaves ret as "".
                while (reader.Read())
                {
                    ret = reader["name"].ToString();
                }
                reader.Close();
            }
            catch { }
            // Errors are swallowed, so a failed query also yields "".
            return ret;
        }


        public override void RemoveClassRoom(string classId)
        {
            // Only the classroom row and its dictionary entry are removed; student rows are not
            // touched here.
            ExecuteSQLCommand("delete from classrooms where uniqueId=@p0", classId);
            TeacherAvailableClasses.Remove(classId);
        }

        public override ClassRoom CreateClassRoom()
        {
            // A new GUID gives a fresh key, and the default name comes from the resources.
            var r = new ClassRoom(Guid.NewGuid().ToString(), Resources.Global_NewClass);
            ExecuteSQLCommand("insert into classrooms(uniqueId, name) values(@p0, @p1)", r.Id, r.Name);

            // Registering the room here makes it appear in GetClassRooms without another login.
            TeacherAvailableClasses[r.Id] = r;
            return r;
        }

        public override List<StudentGroup> GetGroups()
        {
            List<StudentGroup> ret = new List<StudentGroup>();
            try
            {
                /// 查询分组
                var reader = new SQLiteCommand(
                    "select * from groups", _db)
                    .ExecuteReader();
                while (reader.Read())
                {
                    /// 获取组ID
                    int groupId = GetIntValue(reader, "groupId", 0);
                    // Group 0 is the no-group value. GetIntValue also returns 0 when the read
                    // throws, so such rows are dropped as well.
                    if (groupId == 0)
                    {
                        /// 忽略
                        continue;
                    }

                    /// 获取组名称
                    string groupName = GetStringValue(reader, "name", "");

                    /// 添加一个组
                    ret.Add(new StudentGroup(groupId, groupName));
                }
                // The leader column is not read, so loaded groups carry only an id and a name.
                reader.Close();
            }
            catch { }
            return ret;
        }

        public override void OnTeacherRosterChanged(Teacher t, TeacherRosterEvent ev)
        {
            switch (ev)
            {
                case TeacherRosterEvent.TRE_Append:
                    /// 添加教师
                    ExecuteSQLCommand("insert into teachers(uniqueId, name, password) values(@p0, @p1, @p2)", t.Id, t.Name, t.Password);
                    break;
                case TeacherRosterEvent.TRE_Remove:
                    /// 删除教师
                    ExecuteSQLCommand("delete from teachers where uniqueId=@p0", t.Id);
                    break;
                case TeacherRosterEvent.TRE_Update:
                    /// 更新教师信息
                    /// 只更改name和password就行了。教师登录我们没有用id，用的是name。
                    ExecuteSQLCommand("update teachers set name=@p0, password=@p1 where uniqueId=@p2", t.Name, t.Password, t.Id);
                    break;
                default:
                    break;
            }
        }

        public override List<Teacher> GetLastLoginTeacherNames(int nMax)
        {
            List<Teacher> ret = new List<Teacher>();
            try 
            {
                SQLiteCommand command = null;
                // A negative nMax means no limit. For example, nMax = 5 gives "limit 5", and nMax
                // = 0 gives an empty list.
                if (nMax >= 0)
                {
                    command = new SQLiteCommand(
                        string.Format("select * from teachers order by lastLogin desc limit {0}", nMax), _db);
                }
                else
                {
                    // Ordering is by the lastLogin text in descending order. In SQLite, NULLs sort
                    // last in descending order, so teachers who never logged in come at the end.
                    command = new SQLiteCommand(
                        "select * from teachers order by lastLogin desc", _db);
                }
                
                /// 查询教师信息
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Each Teacher is built with its stored password as well as its id and name.
                    string id   = GetStringValue(reader, "uniqueId", "");
                    string name = GetStringValue(reader, "name", "");
                    string pwd  = GetStringValue(reader, "password", "");
                    var t = new Teacher(id, name, pwd);
                    ret.Add(t);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                // On failure, the teachers read before the error are still returned.
                App.log.Warn("GetLastLoginTeacherNames Failed: " + ex);
            }

            return ret;
        }

        public override string WebUrl
        {
            // Puts the http scheme in front of ApiUrl and adds the /app path.
            get { return "http://" + ApiUrl + "/app"; }
        }

    }
}
