/*
 * Runs each task on its own background thread, calling MoveNext until it returns false. Background
 * threads do not keep the process alive on exit, and StopAllCoroutines and Destroy have no effect
 * on running threads.
 */
using System.Collections;
using System.Threading;

namespace Svelto.Tasks
{
	internal class MultiThreadRunner : IRunner {

		public bool paused { get; set; }

		public void StartCoroutine(IEnumerator task) {
			SingleTask stask = new SingleTask(task);

			Thread thread = new Thread(() => {
				// The empty loop steps the task as fast as possible, with no waiting between
				// steps.
				while (stask.MoveNext()) { }
			});

			thread.IsBackground = true;
			thread.Start();
		}

		public void StartCoroutine(IEnumerable task) {
			IEnumerator stask = task.GetEnumerator();

			Thread thread = new Thread(() => {
				while (stask.MoveNext()) { }
			});

			thread.IsBackground = true;
			thread.Start();
		}

		public void StopAllCoroutines() {
		}

		public void Destroy() {
		}
	}
}
