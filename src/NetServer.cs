/*
 * Wraps a native networking library so that devices can connect to this machine, receive its
 * server details and exchange commands with JSON bodies and optional binary payloads. A single
 * instance, Inst, creates the native server in its constructor; Start pushes the server info,
 * starts listening and begins the broadcast announcement. Native connect, disconnect and receive
 * callbacks are static, so they reach the shared client table and the OnEvent and OnRecv delegates
 * through Inst. The Send overloads copy the command, message, destinations and payload into
 * unmanaged buffers, call the native send and then free those buffers. Once DelayedAttachDatabase
 * has run and Start has been called, database changes are either pushed to devices or cause every
 * device to reconnect.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using Newtonsoft.Json.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace EasyClassServer
{
    /// <summary>
    /// 网络服务器
    /// </summary>
    sealed class NetServer
    {
        //设备上下线
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ConnectDelegate(uint srv, ulong cli, IntPtr uniqueId, IntPtr connInfo);

        //设备下线
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DisconnectDelegate(uint srv, ulong cli);

        //收到消息
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint RecvDelegate(uint srv, ulong src, IntPtr uniqueId, IntPtr ptrCmd, IntPtr ptrMsg, IntPtr ptrData, int len, IntPtr userdata);

        /// <summary>
        /// Returns the handle kept in hSrv; the three pointers come from the handler delegates, and
        /// userdata is passed as IntPtr.Zero, so the callbacks find state through Inst instead.
        /// </summary>
        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true, EntryPoint = "CreateServer")]
        private static extern UInt32 CreateServer(UInt16 port, [In]IntPtr fnConnect, [In]IntPtr fnDisconnect, [In]IntPtr fnRecv, IntPtr userdata);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "StartServer")]
        private static extern void StartServer(UInt32 srv);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SetServerInfo")]
        private static extern void SetServerInfo(UInt32 srv, string servInfo);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CloseServer")]
        private static extern void CloseServer(UInt32 srv);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "StartBroadcastInformation")]
        private static extern void StartBroadcastInformation(string info, UInt16 dstPort);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "StopBroadcastInformation")]
        private static extern void StopBroadcastInformation();

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToOne")]
        private static extern void SendToOne(UInt32 srv, ulong dst, [In]IntPtr cmd, [In]IntPtr msg, UInt64 src, [In]IntPtr data, Int32 len);

        /// <summary>
        /// The Send overload for one device passes a pointer to a NUL-terminated UTF-8 uniqueId
        /// here, not a numeric session id.
        /// </summary>
        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToOne2")]
        private static extern void SendToOne2(UInt32 srv, IntPtr dst, [In]IntPtr cmd, [In]IntPtr msg, UInt64 src, [In]IntPtr data, Int32 len);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToAll")]
        private static extern void SendToAll(UInt32 srv, [In]IntPtr cmd, [In]IntPtr msg, UInt64 src, [In]IntPtr data, Int32 len);

        /// <summary>
        /// The broadcast Send passes Master, encoded the same way as the other strings, as the
        /// except argument.
        /// </summary>
        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToAll2")]
        private static extern void SendToAll2(UInt32 srv, IntPtr except, [In]IntPtr cmd, [In]IntPtr msg, UInt64 src, [In]IntPtr data, Int32 len);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToMany")]
        private static extern void SendToMany(UInt32 srv, IntPtr dest, int nDest, IntPtr cmd, IntPtr msg, UInt64 src, IntPtr data, Int32 len);

        /// <summary>
        /// Unlike SendToMany, there is no count: dest points to the JSON array text built by the
        /// multi-destination Send.
        /// </summary>
        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "SendToMany2")]
        private static extern void SendToMany2(uint srv, IntPtr dest, IntPtr cmd, IntPtr msg, ulong src, IntPtr data, int len);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "GetClientList")]
        private static extern int GetClientList(UInt32 srv, IntPtr clientList, IntPtr clientCount);

        [DllImport("NetServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "Disconnect")]
        private static extern void Disconnect(UInt32 srv, ulong cli);

        /// <summary>
        /// Created when the type initializes, so the first use of NetServer runs the constructor
        /// and CreateServer.
        /// </summary>
        public static NetServer Inst = new NetServer();

        #region 事件处理

        /// <summary>
        /// Invoked from RecvCallback on the native library's thread without a null check, so it
        /// must be assigned before devices can send.
        /// </summary>
        public delegate void OnRecvDelegate(UInt64 src, string uniqueId, string cmd, JObject msg, byte[] data);
        public OnRecvDelegate OnRecv;

        /// <summary>
        /// Invoked with conn true and the device's uniqueId on connect, and with conn false and a
        /// null uniqueId on disconnect; like OnRecv it is called without a null check.
        /// </summary>
        public delegate void OnEventDelegate(UInt64 cli, string uniqueId, bool conn);
        public OnEventDelegate OnEvent;

        #endregion

        /// <summary>
        /// Zero means closed; Close and the finalizer both test it and reset it, so CloseServer
        /// runs at most once.
        /// </summary>
        private UInt32 hSrv;

        // Written from the native library's threads, which connect and disconnect devices at once.
        private ConcurrentDictionary<string, NetClient> clients = new ConcurrentDictionary<string, NetClient>();

        //设备上下线
        private ConnectDelegate ConnectHandler = ConnectCallback;
        //设备下线
        private DisconnectDelegate DisconnectHandler = DisconnectCallback;
        //消息
        private RecvDelegate RecvHandler = RecvCallback;

        #region 保持对委托对象的引用，否则它们会被GC回收掉

        /// <summary>
        /// Filled in the constructor from the handler fields; the native library calls through
        /// these addresses for as long as the server exists.
        /// </summary>
        IntPtr fnPtrConnect;
        IntPtr fnPtrDisconnect;
        IntPtr fnPtrRecv;

        #endregion

        /// <summary>
        /// 绑定的IP地址（如果为空则监听所有IP）
        /// </summary>
        private string _Master = "";
        /// <summary>
        /// Only read by the broadcast Send, where it is passed as the excluded destination.
        /// </summary>
        public string Master
        {
            get { return _Master; }
            set { _Master = value; }
        }

        /// <summary>
        /// The function pointers must exist before CreateServer, because it receives them; the
        /// configured port is cast to UInt16.
        /// </summary>
        private NetServer()
        {
            fnPtrConnect = Marshal.GetFunctionPointerForDelegate(ConnectHandler);
            fnPtrDisconnect = Marshal.GetFunctionPointerForDelegate(DisconnectHandler);
            fnPtrRecv = Marshal.GetFunctionPointerForDelegate(RecvHandler);

            hSrv = CreateServer((UInt16)ValvoroUtil.servPort, fnPtrConnect, fnPtrDisconnect, fnPtrRecv, IntPtr.Zero);
        }

        /// <summary>
        /// Skips everything once Close has zeroed hSrv, so an explicit Close followed by
        /// finalization does not close the server twice.
        /// </summary>
        ~NetServer()
        {
            if (hSrv != 0)
            {
                StopBroadcastInformation();
                CloseServer(hSrv);
                hSrv = 0;
            }
        }

        /// <summary>
        /// 延后关联数据库，否则在执行DataBaseTunnel.DataBaseInst时会崩溃，
        /// 原因不明，很诡异。
        /// </summary>
        public void DelayedAttachDatabase()
        {
            // Subscribes for the lifetime of the database instance; there is no matching
            // unsubscribe in this class.
            DatabaseTunnel.DataBaseInst.PropertyChanged += NetServer_PropertyChanged;
        }

        /// <summary>
        /// 数据库信息更新时，将更新后的信息同步到服务端
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetServer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Before Start, the server info and broadcast are not yet live, so changes are
            // ignored; Start reads the current values anyway.
            if (!_Started) return;

            if (e.PropertyName == "TeacherName" || e.PropertyName == "TeacherId") // 教师名称
            {
                JObject msg = new JObject();
                msg["teacherName"] = DatabaseTunnel.DataBaseInst.TeacherName;
                msg["teacherId"] = DatabaseTunnel.DataBaseInst.TeacherId;
                Inst.Send("com.ixroria.smartclass.msg.MsgUpdateServerInfo", msg);
            }
            else if (e.PropertyName == "ClassId") // 班级id
            {
                // A class change drops every connection and restarts the announcement, so devices
                // reconnect to the new class instead of receiving an update message.
                StopBroadcastInformation();
                // Only sessions still marked online are dropped; DisconnectCallback marks them
                // offline when the library reports each disconnect.
                foreach (var client in clients.Values)
                {
                    if (client.online)
                        Disconnect(hSrv, client.sessionId);
                }
                // Runs on a worker task so the property-change handler returns at once; both calls
                // read the new ClassId from the database.
                Task.Factory.StartNew(() =>
                {
                    SetServerInfo(hSrv, GetServerInfo());
                    StartBroadcastInformation(GetBroadcastInfo(), ValvoroUtil.findPort);
                });
            }
            else if (e.PropertyName == "ClassName") // 班级名称
            {
                JObject msg = new JObject();
                msg["className"] = DatabaseTunnel.DataBaseInst.ClassName;
                Inst.Send("com.ixroria.smartclass.msg.MsgUpdateServerInfo", msg);
            }
        }

        /// <summary>
        /// Keys devices by uniqueId, so a device that reconnects reuses its record and only its
        /// sessionId changes, keeping one entry per device.
        /// </summary>
        private static void ConnectCallback(UInt32 srv, UInt64 cli, IntPtr ptrUniqueId, IntPtr ptrConnInfo)
        {
            string uniqueId = ValvoroUtil.NativeToManaged(ptrUniqueId, true);
            if (Inst.clients.ContainsKey(uniqueId))
            {
                NetClient client = Inst.clients[uniqueId];
                client.sessionId = cli;
                client.online = true;
            }
            else
            {
                NetClient client = new NetClient();
                client.uniqueId = uniqueId;
                client.sessionId = cli;
                client.online = true;
                Inst.clients[uniqueId] = client;
            }
            // Raised after the record is updated, so handlers already see the device as online.
            Inst.OnEvent(cli, uniqueId, true);
        }

        /// <summary>
        /// The callback gives only a session id, so the table is scanned linearly; the first match
        /// is marked offline and no event is raised if nothing matches.
        /// </summary>
        private static void DisconnectCallback(UInt32 srv, ulong cli)
        {
            foreach (var client in Inst.clients.Values)
            {
                if (client.sessionId == cli)
                {
                    client.online = false;
                    // The uniqueId is passed as null even though the matched record holds it.
                    Inst.OnEvent(cli, null, false);
                    break;
                }
            }
        }

        // 广播信息
        private string GetBroadcastInfo()
        {
            // The announcement is double-encoded: className names the message type and msgJson
            // carries the inner object as a JSON string, with dataLength 0 because there is no
            // payload.
            JObject root = new JObject();
            root["className"] = "com.ixroria.smartclass.msg.MsgHDServerInfo";
            root["dataLength"] = 0;

            JObject msg = new JObject();
            msg["port"] = ValvoroUtil.servPort;
            msg["teacherName"] = DatabaseTunnel.DataBaseInst.TeacherName;
            msg["teacherId"] = DatabaseTunnel.DataBaseInst.TeacherId;
            msg["className"] = DatabaseTunnel.DataBaseInst.ClassName;
            msg["classId"] = DatabaseTunnel.DataBaseInst.ClassId;
            msg["version"] = "1.0.0-alpha";
            msg["versionCode"] = 20170801;
            msg["webUrl"] = DatabaseTunnel.DataBaseInst.WebUrl;

            root["msgJson"] = msg.ToString();
            return root.ToString();
        }

        // 单播信息
        private string GetServerInfo()
        {
            // Used for SetServerInfo, unlike the broadcast text, and includes FTP and HTTP
            // addresses on the bind IP with fixed ports 17171 and 27272.
            String ip = ValvoroUtil.YK_GetBindIp();

            JObject msg = new JObject();
            msg["ftpUrl"] = String.Format("ftp://{1}:{2}@{0}:17171/", ip, ConfigurationManager.AppSettings["ftpUser"], ConfigurationManager.AppSettings["ftpPassword"]);
            msg["httpUrl"] = String.Format("http://{0}:27272/", ip);
            msg["platform"] = "windows";
            msg["teacherName"] = DatabaseTunnel.DataBaseInst.TeacherName;
            msg["teacherId"] = DatabaseTunnel.DataBaseInst.TeacherId;
            msg["className"] = DatabaseTunnel.DataBaseInst.ClassName;
            msg["classId"] = DatabaseTunnel.DataBaseInst.ClassId;
            msg["version"] = "1.0.0-alpha";
            msg["versionCode"] = 20170801;
            msg["userData"] = DatabaseTunnel.DataBaseInst.TeacherInfo;
            return msg.ToString();
        }

        private bool _Started = false;

        /// <summary>
        /// Server info is set before StartServer so the first devices to connect already get it;
        /// _Started is set last, enabling the property-change handler.
        /// </summary>
        public void Start()
        {
            SetServerInfo(hSrv, GetServerInfo());
            StartServer(hSrv);
            StartBroadcastInformation(GetBroadcastInfo(), ValvoroUtil.findPort);
            _Started = true;
        }

        /// <summary>
        /// Stops the broadcast unconditionally, then closes the server only while the handle is
        /// nonzero.
        /// </summary>
        public void Close()
        {
            StopBroadcastInformation();
            if (hSrv != 0)
            {
                CloseServer(hSrv);
                hSrv = 0;
            }
        }

        /// <summary>
        /// Each string is decoded from its native pointer; a message that is not valid JSON is
        /// dropped without calling OnRecv, and 1 is returned on both paths.
        /// </summary>
        private static UInt32 RecvCallback(UInt32 srv, UInt64 src, IntPtr ptrUniqueId, IntPtr ptrCmd, IntPtr ptrMsg, IntPtr ptrData, Int32 len, IntPtr userdata)
        {
            string uniqueId = ValvoroUtil.NativeToManaged(ptrUniqueId, true);
            string cmd = ValvoroUtil.NativeToManaged(ptrCmd, true);
            string msg = ValvoroUtil.NativeToManaged(ptrMsg, true);
            JObject json = null;
            try
            {
                json = JObject.Parse(msg);
            }
            catch
            {
                return 1;
            }
            byte[] data = null;
            // A len of zero or less leaves data null; otherwise the bytes are copied into a
            // managed array before OnRecv runs.
            if (len > 0)
            {
                data = new byte[len];
                Marshal.Copy(ptrData, data, 0, len);
            }
            Inst.OnRecv(src, uniqueId, cmd, json, data);
            return 1;
        }

        /// <summary>
        /// The caller owns the returned memory and must release it with Marshal.FreeHGlobal, which
        /// every Send overload does after the native call.
        /// </summary>
        private static IntPtr ToNative(byte[] byteArray)
        {
            //转换byte数组到非托管内存指针
            IntPtr pnt = Marshal.AllocHGlobal(byteArray.Length);
            Marshal.Copy(byteArray, 0, pnt, byteArray.Length);
            return pnt;
        }

        private static IntPtr ToNative(string str)
        {
            // Encodes as UTF-8 and appends one zero byte: "ab" becomes the three bytes 0x61, 0x62,
            // 0x00; the explicit zero only repeats what a new array already holds.
            byte[] byteStr = UTF8Encoding.UTF8.GetBytes(str);
            byte[] nulByteStr = new byte[byteStr.Length + 1];
            nulByteStr[byteStr.Length] = 0;
            byteStr.CopyTo(nulByteStr, 0);
            return ToNative(nulByteStr);
        }

        /// <summary>
        /// Sends to all devices except Master with source 0; the payload buffer is allocated only
        /// when data is present, and a null payload is sent as IntPtr.Zero with length 0.
        /// </summary>
        public void Send(string cmd, JObject msg, byte[] data = null)
        {
            IntPtr ptrCmd = ToNative(cmd);
            IntPtr ptrMsg = ToNative(msg.ToString());
            IntPtr ptrExcept = ToNative(Master);
            if (data != null)
            {
                IntPtr ptrData = ToNative(data);
                SendToAll2(hSrv, ptrExcept, ptrCmd, ptrMsg, 0, ptrData, data.Length);
                Marshal.FreeHGlobal(ptrData);
            }
            else
            {
                SendToAll2(hSrv, ptrExcept, ptrCmd, ptrMsg, 0, IntPtr.Zero, 0);
            }
            Marshal.FreeHGlobal(ptrCmd);
            Marshal.FreeHGlobal(ptrMsg);
            Marshal.FreeHGlobal(ptrExcept);
        }

        /// <summary>
        /// Destinations are uniqueIds serialized as JSON array text, e.g. a and b become ["a","b"];
        /// an empty sequence yields "[]".
        /// </summary>
        public void Send(IEnumerable<string> dst, string cmd, JObject msg, byte[] data = null)
        {
            IntPtr ptrCmd = ToNative(cmd);
            IntPtr ptrMsg = ToNative(msg.ToString());
            IntPtr ptrData = IntPtr.Zero;
            if (data != null)
                ptrData = ToNative(data);

            JArray dstList = new JArray();
            foreach (var item in dst)
            {
                dstList.Add(item);
            }
            IntPtr ptrDst = ToNative(dstList.ToString());

            // The length follows data, so a null payload is sent as IntPtr.Zero with length 0.
            SendToMany2(hSrv, ptrDst, ptrCmd, ptrMsg, 0, ptrData, data == null ? 0 : data.Length);

            Marshal.FreeHGlobal(ptrCmd);
            Marshal.FreeHGlobal(ptrMsg);
            Marshal.FreeHGlobal(ptrDst);

            if (ptrData != IntPtr.Zero)
                Marshal.FreeHGlobal(ptrData);
        }

        /// <summary>
        /// Sends to one device identified by uniqueId, with the same buffer handling as the
        /// multi-destination overload.
        /// </summary>
        public void Send(string dst, string cmd, JObject msg, byte[] data = null)
        {
            IntPtr ptrCmd = ToNative(cmd);
            IntPtr ptrMsg = ToNative(msg.ToString());
            IntPtr ptrData = IntPtr.Zero;
            if (data != null)
                ptrData = ToNative(data);

            IntPtr ptrDst = ToNative(dst);
            SendToOne2(hSrv, ptrDst, ptrCmd, ptrMsg, 0, ptrData, data == null ? 0 : data.Length);

            Marshal.FreeHGlobal(ptrCmd);
            Marshal.FreeHGlobal(ptrMsg);
            Marshal.FreeHGlobal(ptrDst);
            if (ptrData != IntPtr.Zero)
                Marshal.FreeHGlobal(ptrData);
        }

    }

    /// <summary>
    /// 连接过的终端
    /// </summary>
    class NetClient
    {
        /// <summary>
        /// The key of the clients table; sessionId is the latest native session and online is
        /// toggled by the connect and disconnect callbacks, while entries are never removed here.
        /// </summary>
        public string uniqueId;
        public ulong sessionId;
        public bool online;
    }
}
