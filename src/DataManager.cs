/*
 * Keeps one shared session object for the teacher client and sends all of its HTTP calls to the
 * school API. API methods go through the instance SendRequest, which adds the token and platform
 * headers and prefixes ApiUrl. It then calls the static SendRequest, which puts the body in the
 * query string for GET or in a JSON or form body for POST, and returns the response text, or null
 * on a WebException. Callers parse that text and treat JSON "code" 200 as success. Polling fills
 * the class-state properties that StudentUrl turns into query parameters, and GetFunctions may
 * replace StudentUrl and ClassUrl from the server menu. Files are downloaded either in the
 * background, cached per URL and reported through OnDownloaded, or synchronously one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EasyClassServer.Properties;
using log4net;
using log4net.Appender;
using log4net.Core;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;
namespace EasyClassServer
{
    public class DataManager
    {
        /// <summary>
        /// Starts with an empty delegate so the property setters can raise it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Maps a remote URL to its local file path. A key whose value is null means that download
        /// is still running. All access locks on the dictionary itself.
        /// </summary>
        private Dictionary<string, string> downloadDict = new Dictionary<string, string>();
        /// <summary>
        /// Only used by DownloadFileSync, so that at most one synchronous download runs at a time.
        /// </summary>
        private object _download_mutex = new object();
        public delegate void OnDownloadDelegate(string url, string filepath);
        /// <summary>
        /// Raised on a thread-pool thread, not the caller's thread, after a background download
        /// from DownloadFile succeeds. It receives the original URL and the local path.
        /// </summary>
        public OnDownloadDelegate OnDownloaded = delegate { };

        private static DataManager _Inst;
        /// <summary>
        /// Creates the single instance the first time it is read; the private constructor stops
        /// other code from making more.
        /// </summary>
        public static DataManager Inst
        {
            get
            {
                if (_Inst == null)
                {
                    _Inst = new DataManager();
                }
                return _Inst;
            }
        }

        /// <summary>
        /// These ServicePointManager settings are process-wide, so they apply to every
        /// HttpWebRequest in the application, not only this class's. TLS 1.2 is forced, up to 512
        /// connections per host are allowed, and with Expect100Continue off a POST body is sent
        /// without first waiting for a 100 response.
        /// </summary>
        private DataManager()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.DefaultConnectionLimit = 512;
            ServicePointManager.Expect100Continue = false;
        }


        /// <summary>
        /// Builds "key=value" pairs joined by "&amp;". Only values are URL-encoded; keys are used
        /// as they are. For example {"a":"x y","b":1} becomes "a=x+y&amp;b=1". A null value throws
        /// on ToString.
        /// </summary>
        private static string GetWebStyleFormData(Dictionary<string, object> formData)
        {
            var postStr = new StringBuilder();

            bool isFirst = true;
            foreach (KeyValuePair<string, object> de in formData)
            {
                if (isFirst)
                    isFirst = false;
                else
                    postStr.Append("&");
                postStr.AppendFormat("{0}={1}", de.Key, HttpUtility.UrlEncode(de.Value.ToString()));
            }
            return postStr.ToString();
        }

        /// <summary>
        /// Same encoding for a JObject. A string token's ToString gives its text without quotes, so
        /// {"deviceType":1} becomes "deviceType=1". Nested objects or arrays would be written as
        /// JSON text before encoding.
        /// </summary>
        private static string GetWebStyleFormData(JObject formData)
        {
            var postStr = new StringBuilder();

            bool isFirst = true;
            foreach (KeyValuePair<string, JToken> de in formData)
            {
                if (isFirst)
                    isFirst = false;
                else
                    postStr.Append("&");
                postStr.AppendFormat("{0}={1}", de.Key, HttpUtility.UrlEncode(de.Value.ToString()));
            }
            return postStr.ToString();
        }

        /// <summary>
        /// Decodes the whole body as UTF-8 whatever charset the response declares, and disposes the
        /// stream once it has been read.
        /// </summary>
        private static string GetResponse(HttpWebResponse rsp)
        {
            string txt = "";
            using (Stream resStream = rsp.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(resStream, Encoding.UTF8))
                {
                    txt = sr.ReadToEnd();
                }
            }
            return txt;
        }
        /// <summary>
        /// SendRequest compares its type argument against these by value. A POST with any other
        /// type string sends no body.
        /// </summary>
        private const string CONTENT_TYPE_FORM = "application/x-www-form-urlencoded";
        private const string CONTENT_TYPE_JSON = "application/json";

        /// <summary>
        /// The body goes to the query string for GET and to the request body for POST. For any
        /// other method it is ignored. A non-success HTTP status makes GetResponse throw a
        /// WebException, so error replies come back as null, the same as a timeout or a network
        /// failure. Exceptions of other types are not caught here.
        /// </summary>
        private static string SendRequest(string url, Dictionary<string, string> header, JObject body, string method = "POST", string type = CONTENT_TYPE_JSON, int timeout = 12000)
        {
            var tempUrl = url;
            // An empty or null body adds no "?", so the URL is used unchanged.
            if (method == "GET" && body != null && body.Count > 0)
            {
                tempUrl = url + "?" + GetWebStyleFormData(body);
                App.log.Info(tempUrl);
            }
            var req = (HttpWebRequest)WebRequest.Create(tempUrl);
            req.Method = method;
            req.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
            if (header != null)
            {
                foreach (var item in header)
                {
                    req.Headers.Add(item.Key, item.Value);
                }
            }
            // Timeout is in milliseconds and covers both getting the request stream and waiting
            // for the response.
            req.Timeout = timeout;
            string ret;
            try
            {
                if (method == "POST" && body != null && body.Count > 0)
                {
                    req.ContentType = type;
                    string postData = "";
                    if (type == CONTENT_TYPE_JSON)
                    {
                        postData = body.ToString();
                    }
                    else if (type == CONTENT_TYPE_FORM)
                    {
                        postData = GetWebStyleFormData(body);
                    }

                    // Encoding happens before the stream is opened, so an empty encoding result
                    // leaves the request without a body stream.
                    if (!string.IsNullOrEmpty(postData))
                    {
                        byte[] byteRequest = System.Text.Encoding.UTF8.GetBytes(postData);
                        using (var rsfs = req.GetRequestStream())
                        {
                            rsfs.Write(byteRequest, 0, byteRequest.Length);
                        }
                    }
                }
                ret = GetResponse((HttpWebResponse)req.GetResponse());
            }
            catch (WebException e)
            {
                App.log.Warn(tempUrl + "\n" + e.Message);
                // The error response can carry an open connection, so it is disposed here before
                // null is returned.
                e.Response?.Dispose();
                ret = null;
            }
            return ret;
        }

        private string _teacherId;
        /// <summary>
        /// This setter and the TeacherName and ClassName setters raise PropertyChanged only when
        /// the value really changes; assigning the same value does nothing.
        /// </summary>
        public string TeacherId
        {
            set
            {
                if (_teacherId != value)
                {
                    _teacherId = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("TeacherId"));
                }
            }
            get { return _teacherId; }
        }


        private string _teacherName;
        public string TeacherName
        {
            set
            {
                if (_teacherName != value)
                {
                    _teacherName = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("TeacherName"));
                }
            }
            get { return _teacherName; }
        }

        private string _className;
        public string ClassName
        {
            set
            {
                if (_className != value)
                {
                    _className = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("ClassName"));
                }
            }
            get { return _className; }
        }

        private string _classId;
        public string ClassId
        {
            get { return _classId; }
        }

        public static readonly string publicClassId = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
        public static readonly string publicClassName = Resources.Global_PublicClass;

        /// <summary>
        /// Read once from appSettings "baseUrl" and cached, with the built-in host as a fallback
        /// when the setting is missing or empty. Later changes to the config are not seen.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_BaseUrl))
                {
                    _BaseUrl = System.Configuration.ConfigurationManager.AppSettings["baseUrl"];
                    if (string.IsNullOrEmpty(_BaseUrl))
                        _BaseUrl = "https://test-web.example";
                }
                return _BaseUrl;
            }
        }

        /// <summary>
        /// Cached the same way from appSettings "apiUrl". Every API path in the instance
        /// SendRequest is appended to this value.
        /// </summary>
        public string ApiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_ApiUrl))
                {
                    _ApiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"];
                    if (string.IsNullOrEmpty(_ApiUrl))
                        _ApiUrl = "https://api-test.example";
                }
                return _ApiUrl;
            }
        }

        private string _BaseUrl, _ApiUrl;

        private string _Token;
        public string Token { set { _Token = value; } get { return _Token; } }

        private string _AttendClassId;
        /// <summary>
        /// Each read makes a blocking request through GetAttendClassId. When that returns nothing,
        /// the last known value is returned instead, whether it came from an earlier read or from
        /// the setter.
        /// </summary>
        public string AttendClassId
        {
            get
            {
                var temp = GetAttendClassId();
                if (!string.IsNullOrEmpty(temp))
                {
                    _AttendClassId = temp;
                }
                return _AttendClassId;
            }
            set
            {
                if (_AttendClassId != value)
                {
                    _AttendClassId = value;
                }
            }
        }

        private JObject _UserInfo;
        public JObject UserInfo
        {
            get { return _UserInfo; }
            set
            {
                if (_UserInfo != value)
                    _UserInfo = value;
            }
        }

        /// <summary>
        /// Throws when UserInfo has not been set or has no "schoolId" entry, because the token is
        /// read without a null check.
        /// </summary>
        public Int64 SchoolId
        {
            get
            {
                return UserInfo["schoolId"].ToObject<Int64>();
            }
        }

        /// <summary>
        /// Sends the token header on every call, even when Token is null. The default timeout here
        /// is 8000 ms, while the static overload defaults to 12000 ms.
        /// </summary>
        private string SendRequest(string path, JObject body, string method = "POST", string type = CONTENT_TYPE_JSON, int timeout = 8000)
        {
            var header = new Dictionary<string, string>()
            {
                { "token", Token },
                { "platform", "TEACHER_PC" },
            };
            return SendRequest(ApiUrl + path, header, body, method, type, timeout);
        }

        /// <summary>
        /// ClassState, SchoolClassId, LessonId and SysSubjectId are written only by
        /// GetStudentCounter and are read by StudentUrl.
        /// </summary>
        public int ClassState { get; private set; }
        public Int64 SchoolClassId { get; private set; }
        public Int64 LessonId { get; private set; }
        public Int64 SysSubjectId { get; private set; }
        /// <summary>
        /// Returns false when there is no response, when code is not 200, or when parsing fails.
        /// Fields are written in order, so a failure partway through can leave the ref parameters
        /// and properties partly updated.
        /// </summary>
        public bool GetStudentCounter(ref string firstLine, ref string secondLine, ref ulong cycle)
        {
            var txt = SendRequest("/pad/pc/rollPolling", null, "GET");
            if (string.IsNullOrEmpty(txt))
                return false;
            try
            {
                var jo = JObject.Parse(txt);
                if (jo["code"].ToObject<int>() == 200)
                {
                    var data = jo["data"] as JObject;
                    firstLine = data["firstLine"].ToObject<string>();
                    secondLine = data["secondLine"].ToObject<string>();
                    cycle = data["pollingTime"].ToObject<ulong>();
                    ClassState = data["startClassStatus"].ToObject<int>();
                    // A null or non-integer lessonId or sysSubjectId keeps the previous value. A
                    // key that is missing altogether throws, and the catch below turns that into
                    // false.
                    if (data["lessonId"].Type == JTokenType.Integer)
                        LessonId = data["lessonId"].ToObject<Int64>();
                    if (data["sysSubjectId"].Type == JTokenType.Integer)
                        SysSubjectId = data["sysSubjectId"].ToObject<Int64>();

                    var jClassList = data["schoolClassList"];
                    // Only the first class in the list is used. An empty array throws at index 0,
                    // so the method returns false even though the earlier fields were already
                    // updated.
                    if (jClassList != null && jClassList.Type == JTokenType.Array)
                    {
                        JArray classList = jClassList.ToObject<JArray>();
                        SchoolClassId = classList[0]["schoolClassId"].ToObject<Int64>();
                        ClassName = classList[0]["className"].ToObject<string>();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                App.log.Error("/pad/pc/rollPolling Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uploads in two steps. First it asks "/oss/sign" for an upload directory, a file name and
        /// signed form fields for this file type. Then ValvoroUtil.PostFile posts the file as a
        /// form straight to the returned host. It returns the resulting public URL, or null if the
        /// file is missing, the signing call fails, the upload reply is empty, or anything throws.
        /// </summary>
        public string PostFile(string file)
        {
            var fileInfo = new FileInfo(file);
            if (!fileInfo.Exists)
                return null;
            const string signUrl = "/oss/sign";
            var body = new JObject();
            body.Add("application", ValvoroUtil.GetFileType(fileInfo.Extension));
            var txt = SendRequest(signUrl, body, "GET");
            if (string.IsNullOrEmpty(txt))
                return null;
            try
            {
                var jo = JObject.Parse(txt);
                if (jo["code"].ToObject<int>() != 200)
                    return null;
                var host = jo["data"]["host"].ToObject<string>();
                var dir = jo["data"]["upload_dir"].ToObject<string>();
                // The server's name gets the local extension, so "abc" and ".mp4" give "abc.mp4".
                // With dir "video/" the key is "video/abc.mp4" and the result is host +
                // "/video/abc.mp4".
                var fileName = jo["data"]["file_name"].ToObject<string>() + fileInfo.Extension;
                var formData = new JObject();
                formData.Add("key", dir + fileName);
                formData.Add("dir", dir);
                formData.Add("policy", jo["data"]["policy"].ToObject<string>());
                formData.Add("signature", jo["data"]["signature"].ToObject<string>());
                formData.Add("OSSAccessKeyId", jo["data"]["access_id"].ToObject<string>());
                formData.Add("success_action_status", "200");
                txt = ValvoroUtil.PostFile(host, file, formData, null, IntPtr.Zero);
                if (string.IsNullOrEmpty(txt))
                {
                    App.log.Error(string.Format("PostFile({0}) Failed:\n", file));
                    return null;
                }
                else
                {
                    var res = host + "/" + dir + fileName;
                    App.log.Info("PostFile OK: " + res);
                    return res;
                }
            }
            catch (Exception pe)
            {
                App.log.Error(string.Format("PostFile({0}) Failed:\n", file) + pe.Message);
                return null;
            }
        }

        /// <summary>
        /// A null response makes JObject.Parse throw, and the catch turns that into false.
        /// </summary>
        public bool SaveVideo(string resUrl, string file)
        {
            const string url = "/pad/pc/attend/video";
            var body = new JObject();
            body.Add("resourceUrl", resUrl);
            body.Add("resourceExtension", ValvoroUtil.getSuffix(file));
            var txt = SendRequest(url, body, "POST", CONTENT_TYPE_JSON);
            try
            {
                return JObject.Parse(txt)["code"].ToObject<int>() == 200;
            }
            catch (Exception pe)
            {
                App.log.Error("SaveVideo Failed: " + pe.Message);
                return false;
            }
        }

        /// <summary>
        /// Reading AttendClassId makes its own request first, so each push makes two API calls.
        /// </summary>
        public bool PushScreenShot(string url, string file)
        {
            const string urlPath = "/pad/teacher/attend/sendPrintScreen";
            var body = new JObject();
            body.Add("attendClassId", AttendClassId);
            body.Add("resourceUrl", url);
            body.Add("resourceExtension", ValvoroUtil.getSuffix(file));
            var txt = SendRequest(urlPath, body, "POST", CONTENT_TYPE_JSON);
            try
            {
                return JObject.Parse(txt)["code"].ToObject<int>() == 200;
            }
            catch (Exception pe)
            {
                App.log.Error(string.Format("PushScreenShot({0}, {1}), Exception: {2}", url, file, pe.Message));
                return false;
            }
        }
        /// <summary>
        /// Returns the numeric id as a decimal string. A null response, a non-200 code or a missing
        /// field all end in null through the catch.
        /// </summary>
        private string GetAttendClassId()
        {
            try
            {
                var txt = SendRequest("/pad/attend/userAttendInfo", null, "GET");
                var retObj = JObject.Parse(txt);
                if (retObj["code"].ToObject<int>() == 200)
                {
                    var res = retObj["data"]["attendClassId"].ToObject<Int64>();
                    return res.ToString();
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The result is ignored; only the request is sent.
        /// </summary>
        public void Quit()
        {
            try
            {
                // SendRequest already handles WebException; this catch also covers anything else so
                // quitting never throws.
                SendRequest("/pad/pc/exit", null, "POST");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Never blocks on the network. The first call for a URL stores null and starts the
        /// download, and calls made while it runs also get null. After success the cached path is
        /// returned and OnDownloaded fires. After failure the entry is removed, so the next call
        /// tries again.
        /// </summary>
        public string DownloadFile(string url)
        {
            // Checking and inserting under one lock means concurrent callers start at most one
            // download per URL.
            lock (downloadDict)
            {
                if (downloadDict.ContainsKey(url))
                {
                    return downloadDict[url];
                }
                else
                {
                    downloadDict[url] = null;
                }
            }
            Task.Run(() =>
            {
                StringBuilder buffer = new StringBuilder(512);
                // Any non-zero return counts as success, and the buffer then holds the local file
                // path.
                if (ValvoroUtil.DownloadFileFromUrl(ValvoroUtil.UrlEncode(url), ValvoroUtil.GetTempDirectory(), buffer, null, IntPtr.Zero) != 0)
                {
                    var res = buffer.ToString();
                    lock (downloadDict)
                    {
                        downloadDict[url] = res;
                    }
                    // Called outside the lock, so a handler may call DownloadFile again without
                    // deadlocking on the dictionary.
                    OnDownloaded(url, res);
                }
                else
                {
                    lock (downloadDict)
                    {
                        downloadDict.Remove(url);
                    }
                }
            });
            return null;
        }
        /// <summary>
        /// Blocks the caller until done and saves under the temp directory plus subDir. Nothing is
        /// cached, so every call downloads again; null means failure.
        /// </summary>
        public string DownloadFileSync(string url, string subDir)
        {
            lock (_download_mutex)
            {
                StringBuilder buffer = new StringBuilder(512);
                if (ValvoroUtil.DownloadFileFromUrl(ValvoroUtil.UrlEncode(url), ValvoroUtil.GetTempDirectory() + "\\" + subDir, buffer, null, IntPtr.Zero) != 0)
                {
                    App.log.Info(string.Format("DownloadFileSync({0}) ==> {1}", url, buffer.ToString()));
                    return buffer.ToString();
                }
                else
                {
                    return null;
                }
            }
        }
        private string _ClassUrl;
        public string ClassUrl
        {
            // An unset or empty value falls back to BaseUrl + "/#/class".
            get { return string.IsNullOrEmpty(_ClassUrl) ? BaseUrl + "/#/class" : _ClassUrl; }
            set { _ClassUrl = value; }
        }
        private string _StudentUrl;
        public string StudentUrl
        {
            // Adds the current polling state to the base or configured URL. For example, with
            // ClassState 1, SchoolClassId 5, LessonId 7, SysSubjectId 3 and ClassName "A", it
            // gives BaseUrl +
            // "/#/student?isStartingClass=1&schoolClassId=5&lessonId=7&sysSubjectId=3&className=A".
            get
            {
                string temp;
                if (string.IsNullOrEmpty(_StudentUrl))
                {
                    temp = BaseUrl + "/#/student";
                }
                else
                {
                    temp = _StudentUrl;
                }
                // A configured URL that already has a query string is continued with "&" rather
                // than given a second "?".
                temp += temp.Contains('?') ? "&" : "?";
                temp += "isStartingClass=" + ClassState.ToString();
                temp += "&schoolClassId=" + SchoolClassId.ToString();
                temp += "&lessonId=" + LessonId.ToString();
                temp += "&sysSubjectId=" + SysSubjectId.ToString();
                temp += "&className=" + ValvoroUtil.UrlEncode(ClassName);
                return temp;
            }
            set { _StudentUrl = value; }
        }

        /// <summary>
        /// Requests the menu for the current ClassType and builds a ButtonFunction for each entry.
        /// Any error is logged, and the buttons built before it are still returned. Afterwards, the
        /// first "BALL" entry that has children may replace StudentUrl and ClassUrl.
        /// </summary>
        public List<ButtonFunction> GetFunctions()
        {
            var res = new List<ButtonFunction>();
            try
            {
                var body = new JObject();
                // ClassType is a uint, so the query becomes, for example, "deviceType=1".
                body["deviceType"] = ClassType;
                var txt = SendRequest("/pad/pc/menu", body, "GET");
                var retObj = JObject.Parse(txt);
                if (retObj["code"].ToObject<int>() == 200)
                {
                    var items = retObj["data"].ToObject<JArray>();
                    for (int i = 0; i < items.Count; ++i)
                    {
                        JToken item = items[i];
                        res.Add(new ButtonFunction(item as JObject));
                    }
                }
            }
            catch (Exception e)
            {
                App.log.Error("GetFunctions Error: " + e.Message);
            }

            foreach (var item in res)
            {
                if (item.Code == "BALL" && item.children != null)
                {
                    foreach (var item2 in item.children)
                    {
                        if (item2.Code == "UP_ATTEND_CLASS")
                            StudentUrl = item2.Url;
                        else if (item2.Code == "DOWN_ATTEND_CLASS")
                            ClassUrl = item2.Url;
                    }
                    // Only the first "BALL" entry with children is used; any later ones are
                    // skipped.
                    break;
                }

            }
            return res;
        }
        /// <summary>
        /// Stored in the profile under section "SET", key "classType", and read back every time,
        /// defaulting to 1 when absent. The setter always raises PropertyChanged, even when the
        /// value is unchanged.
        /// </summary>
        public uint ClassType
        {
            set
            {
                ValvoroUtil.SetProfileInt("SET", "classType", value);
                PropertyChanged(this, new PropertyChangedEventArgs("ClassType"));
            }
            get
            {
                var tempSetting = ValvoroUtil.GetProfileInt("SET", "classType");
                return tempSetting == null ? 1 : (uint)tempSetting;
            }
        }
        public static string LastError;
    }

    /// <summary>
    /// Pairs a label with the list of students counted under it.
    /// </summary>
    public class HistogramChartData
    {
        public string Label;
        public List<Student> Data = new List<Student>();
    }
}
