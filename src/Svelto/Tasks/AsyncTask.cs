using System.Collections;

namespace Svelto.Tasks
{
	/// <summary>
	/// Lets an ITask run as a coroutine: each enumeration calls Execute, then yields the task until
	/// isDone.
	/// </summary>
	public class AsyncTask : IEnumerable {

		public ITask task { get; private set; }

		public AsyncTask(ITask task) {
			this.task = task;
		}

		public IEnumerator GetEnumerator() {
			task.Execute();

			while (!task.isDone) {
				yield return task;
			}
		}

		public override string ToString() {
			return task.ToString();
		}
	}
}
