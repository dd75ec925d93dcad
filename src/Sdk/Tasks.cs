using System;

namespace FenleNix {
	/// <summary>
	/// The outcome of an asynchronous SDK call; a callback added after the finish runs at once.
	/// </summary>
	public interface ITask {
		bool IsFinished { get; }
		bool IsSuccessful { get; }
		string Error { get; }
		ITask NotifyFinished(Action<ITask> callback);
	}

	public interface ITask<T> : ITask {
		T Result { get; }
	}

	public interface IProgressTask<T> : ITask<T> {
		float Progress { get; }
		IProgressTask<T> NotifyProgressChanged(Action<IProgressTask<T>> callback);
	}

	/// <summary>
	/// Tasks are finished from pool and timer threads, so finishing and adding callbacks are
	/// guarded by one lock; the callbacks run outside it, on the finishing thread.
	/// </summary>
	public class BasicTask : ITask {
		private readonly object _lock = new object();
		private Action<ITask> _finishedEvent;

		public BasicTask() {
		}

		public BasicTask(Action action) {
			Action = action;
		}

		public Action Action { get; set; }
		public bool IsFinished { get; private set; }
		public bool IsSuccessful { get; private set; }
		public string Error { get; private set; }

		public ITask Start() {
			if (Action != null) Action();
			return this;
		}

		public ITask NotifyFinished(Action<ITask> callback) {
			lock (_lock) {
				if (!IsFinished) {
					_finishedEvent += callback;
					return this;
				}
			}
			callback(this);
			return this;
		}

		public void Finish(bool success, string error) {
			Action<ITask> handler;
			lock (_lock) {
				if (IsFinished) return;
				IsSuccessful = success;
				Error = error;
				IsFinished = true;
				handler = _finishedEvent;
				_finishedEvent = null;
			}
			if (handler != null) handler(this);
		}

		public void FinishSuccessfully() {
			Finish(true, null);
		}
	}

	public class BasicTask<T> : BasicTask, ITask<T> {
		public T Result { get; private set; }

		public void FinishSuccessfully(T result) {
			Result = result;
			FinishSuccessfully();
		}
	}
}
