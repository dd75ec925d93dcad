/*
 * Tests the two core pieces that the SDK's threads share: a task's finish callbacks and its single
 * finish, and the message queue's per-frame draining.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace FenleNix.Tests {
	public class CoreTests {
		[Fact]
		public void FinishedCallbacksRunOnceWhetherAddedBeforeOrAfterTheFinish() {
			var task = new BasicTask<int>();
			var calls = new List<string>();
			task.NotifyFinished(t => calls.Add("before"));
			task.FinishSuccessfully(7);
			// A second finish is ignored, so the result stays 7 and the task stays successful.
			task.Finish(false, "again");
			task.NotifyFinished(t => calls.Add("after"));

			Assert.Equal(new[] { "before", "after" }, calls);
			Assert.True(task.IsSuccessful);
			Assert.Equal(7, task.Result);
		}

		[Fact]
		public void QueuedActionsRunInOrderOnUpdateAndThosePostedDuringItOnTheNext() {
			var queue = MessageQueue.Instance;
			queue.Update();
			var calls = new List<int>();
			var poster = new Thread(() => {
				queue.PostAction(() => calls.Add(1));
				// The action posted from inside Update is not part of that Update's count, so 3 is
				// added one frame later.
				queue.PostAction(() => queue.PostAction(() => calls.Add(3)));
				queue.PostAction(() => calls.Add(2));
			});
			poster.Start();
			poster.Join();
			Assert.Empty(calls);

			queue.Update();
			Assert.Equal(new[] { 1, 2 }, calls);
			queue.Update();
			Assert.Equal(new[] { 1, 2, 3 }, calls);
		}
	}
}
