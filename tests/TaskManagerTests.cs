using System.Collections.Generic;
using EasyClassServer;
using Xunit;

namespace EasyClassServer.Tests
{
    public class TaskManagerTests
    {
        [Fact]
        public void StatusChangeIsRaisedOncePerRealChange()
        {
            var seen = new List<(ECTaskID, bool)>();
            // TaskManager.Inst is shared, so the handler is removed in finally to keep other tests
            // unaffected.
            TaskManager.StatusHandler h = (id, running) => seen.Add((id, running));
            TaskManager.Inst.OnStatusChanged += h;
            try
            {
                TaskManager.Inst[ECTaskID.TaskReview].IsRunning = true;
                // Setting the same value again must not raise a second event.
                TaskManager.Inst[ECTaskID.TaskReview].IsRunning = true;
                Assert.Same(TaskManager.Inst[ECTaskID.TaskReview], TaskManager.Inst.RunningTask);
                TaskManager.Inst[ECTaskID.TaskReview].IsRunning = false;
                TaskManager.Inst[ECTaskID.TaskReview].IsRunning = false;
            }
            finally
            {
                TaskManager.Inst.OnStatusChanged -= h;
            }
            Assert.Equal(new[] { (ECTaskID.TaskReview, true), (ECTaskID.TaskReview, false) }, seen);
            // Once stopped, no task is reported as running.
            Assert.Null(TaskManager.Inst.RunningTask);
        }
    }
}
