/*
 * Push setup and channel subscription, each returning an ITask; the listener declares nothing.
 */
namespace FenleNix.Push {
	public interface IPushManager {
		ITask Init(string senderId, IPushNotificationListener listener);
		ITask Subscribe(string channel);
		ITask Unsubscribe(string channel);
	}

	public interface IPushNotificationListener {
	}
}
