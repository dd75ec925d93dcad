using System;
using System.Collections.Generic;
using UnityEngine;

namespace FenleNix {
	/// <summary>
	/// Carries actions from pool and timer threads to the engine's main loop, which runs them in
	/// Update; an action posted while Update runs waits for the next frame.
	/// </summary>
	public class MessageQueue : MonoBehaviour {
		private static readonly object InstanceLock = new object();
		private static MessageQueue _instance;
		private readonly Queue<Action> _actions = new Queue<Action>();

		public static MessageQueue Instance {
			get {
				lock (InstanceLock) {
					if (_instance == null) {
						var queueObject = new GameObject("FenleNix.MessageQueue");
						queueObject.hideFlags = HideFlags.HideAndDontSave;
						_instance = queueObject.AddComponent<MessageQueue>();
					}
					return _instance;
				}
			}
		}

		public void PostAction(Action action) {
			lock (_actions) {
				_actions.Enqueue(action);
			}
		}

		public void Update() {
			int count;
			lock (_actions) {
				count = _actions.Count;
			}
			for (; count > 0; count--) {
				Action action;
				lock (_actions) {
					action = _actions.Dequeue();
				}
				action();
			}
		}
	}
}
