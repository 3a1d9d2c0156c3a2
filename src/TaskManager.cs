/*
 * Tracks the app's classroom tasks as one ECTask per ECTaskID, each with a running flag.
 * TaskManager creates every task once in its constructor and forwards each task's status callback
 * to its own OnStatusChanged, so listeners subscribe in one place. A task reports only when
 * IsRunning actually flips. RunningTask finds a running task by scanning, and Snapshotting is a
 * separate flag that raises no notification.
 */
using System.Collections.Generic;

namespace EasyClassServer
{
    //任务ID
    public enum ECTaskID
    {
        TaskMark, //批改
        TaskTest, //答题
        TaskResponder,//抢答
        TaskSnapshot, //快照
        TaskReview, //互评
        TaskDesktopLive, //桌面直播
        TaskDemon, //魔鬼点名
        TaskMira, //瞄瞄一下
        TaskSendFile,//发送文件
        TaskLockAll,// 全局锁定
        TaskLockSingle,// 单个锁定
        TaskShowName,// 随机点名
        TaskShutDown,// 关机
        TaskTimer// 倒计时
    }

    public class ECTask
    {
        public delegate void StatusHandler(ECTaskID taskId, bool isRunning);
        public ECTaskID TaskID;
        private bool _isRunning = false; 

        public bool IsRunning
        {
            get{ return _isRunning; }

            set
            {
                // Assigning the same value again fires nothing.
                if (_isRunning != value)
                {
                    _isRunning = value;
                    OnStatusChanged(TaskID, _isRunning);
                }
            }
        }

        //任务开启或关闭时的回调
        public StatusHandler OnStatusChanged = delegate { return; };

        public ECTask(ECTaskID task)
        {
            TaskID = task;
        }

        //获取任务名字
        public string TaskName
        {
            // Indexes TaskNames by the enum's numeric value, so the array order must match the
            // enum: TaskMark is 0 and TaskTimer is 13.
            get { return TaskNames[(int)TaskID]; }
        }

        /// <summary>
        /// Fourteen entries, one per ECTaskID in declaration order; the last is a literal, not a
        /// resource.
        /// </summary>
        private static string[] TaskNames = new string[]
        {
            Properties.Resources.Main_Marker,
            Properties.Resources.Main_Test,
            Properties.Resources.Main_Responder,
            Properties.Resources.Main_Snapshot,
            Properties.Resources.Main_Review,
            Properties.Resources.Home_Desktoplive,
            Properties.Resources.Home_Demon,
            Properties.Resources.Home_Mira,
            Properties.Resources.Home_SendFile,
            Properties.Resources.Home_LockAll,
            Properties.Resources.Home_LockOne,
            Properties.Resources.Home_Random,
            Properties.Resources.Home_Shutdown,
            "计时器"
        };

     
    }

    //任务管理器
    public class TaskManager
    {
        public delegate void StatusHandler(ECTaskID taskId, bool isRunning);
        public static TaskManager Inst = new TaskManager();
        private Dictionary<ECTaskID, ECTask> _taskList = new Dictionary<ECTaskID, ECTask>(); //进行的任务的字典
        private bool _snapshotting = false; //快照是否正在进行

        public StatusHandler OnStatusChanged = delegate { return; };
        protected TaskManager()
        {
            // Walking from TaskMark to TaskTimer relies on consecutive enum values, and only ids
            // in that range get an entry that the indexer can return.
            for (var i = ECTaskID.TaskMark; i <= ECTaskID.TaskTimer; ++i)
            {
                var t = new ECTask(i);
                _taskList[i] = t;
                t.OnStatusChanged += OnStatusChangedImpl;
            }
        }

        public ECTask this[ECTaskID index]
        {
            get { return _taskList[index]; }
        }

        public ECTask RunningTask
        {
            get
            {
                // Returns the first running task in dictionary order, or null when none runs. If
                // several run, only one is returned.
                foreach (ECTask t in _taskList.Values)
                {
                    if (t.IsRunning)
                        return t;
                }
                return null;
            }
        }

        // 任务的状态有变化
        private void OnStatusChangedImpl(ECTaskID taskId, bool isRunning)
        {
            OnStatusChanged(taskId, isRunning);
        }

        // 快照是否正在进行
        public bool Snapshotting
        {
            get { return _snapshotting; }

            set
            {
                // Only stores the value; unlike ECTask.IsRunning, it raises no callback.
                if (_snapshotting != value)
                {
                    _snapshotting = value;
                }
            }
        }
    }
}
