/*
 * Stands in for a push service. Init, Subscribe and Unsubscribe each return a task that completes
 * after a 1.5-second timer. When the timer fires, a network check decides between success and a
 * "Network not available" failure. That outcome is posted through MessageQueue rather than set on
 * the timer thread. Subscribe and unsubscribe tasks stay in their lists until their timer finishes
 * them.
 */
using FenleNix.Push;

namespace FenleNix.Default {
internal class PushManagerStub : IPushManager {
    public ITask Init(string senderId, IPushNotificationListener listener) {
        var task = new BasicTask();
        var timer = new System.Timers.Timer(Latency);
        // FinishTask disposes the timer first, which stops it after its first tick.
        timer.Elapsed += (a, b) => FinishTask(task, timer);
        timer.Start();
        return task;
    }

    public ITask Subscribe(string channel) {
        var task = new BasicTask();
        lock (_subscribeTasks) _subscribeTasks.Add(task);
        var timer = new System.Timers.Timer(Latency);
        timer.Elapsed += (a, b) => FinishSubscribe(task, timer);
        timer.Start();
        return task;
    }

    public ITask Unsubscribe(string channel) {
        var task = new BasicTask();
        lock (_unsubscribeTasks) _unsubscribeTasks.Add(task);
        var timer = new System.Timers.Timer(Latency);
        timer.Elapsed += (a, b) => FinishUnsubscribe(task, timer);
        timer.Start();
        return task;
    }

    /// <summary>
    /// This runs on a timer thread, and IsNetworkAvailable blocks there for up to its 10-second
    /// request timeout.
    /// </summary>
    private void FinishTask(BasicTask task, System.Timers.Timer timer) {
        timer.Dispose();
        if (SdkUtilsStandalone.IsNetworkAvailable()) {
            MessageQueue.Instance.PostAction(() => task.FinishSuccessfully());
        } else {
            MessageQueue.Instance.PostAction(() => task.Finish(false, "Network not available"));
        }
    }

    /// <summary>
    /// The task is removed from the list only after its result has been posted.
    /// </summary>
    private void FinishSubscribe(BasicTask task, System.Timers.Timer timer) {
        FinishTask(task, timer);
        lock (_subscribeTasks) _subscribeTasks.Remove(task);
    }

    private void FinishUnsubscribe(BasicTask task, System.Timers.Timer timer) {
        FinishTask(task, timer);
        lock (_unsubscribeTasks) _unsubscribeTasks.Remove(task);
    }

    /// <summary>
    /// Plain Lists edited from timer threads, so each edit holds the list's lock.
    /// </summary>
    private  System.Collections.Generic.IList<BasicTask> _subscribeTasks = new System.Collections.Generic.List<BasicTask>();
    private  System.Collections.Generic.IList<BasicTask> _unsubscribeTasks = new System.Collections.Generic.List<BasicTask>();

    /// <summary>
    /// Timer interval in milliseconds, so 1500 means 1.5 seconds.
    /// </summary>
    private const int Latency = 1500;

    private System.Timers.Timer _timer;
    private System.Timers.Timer _subscribeTimer;
    private System.Timers.Timer _unsubscribeTimer;

    private BasicTask _initTask;
}
}
