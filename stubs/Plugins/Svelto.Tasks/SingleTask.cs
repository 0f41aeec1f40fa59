// Stand-in for Svelto.Tasks' SingleTask (Svelto.Tasks plug-in): one task as a plain enumerator, nested ones included.
using System.Collections;

namespace Svelto.Tasks {
	public class SingleTask : IEnumerator {
		private readonly IEnumerator _task;
		private TaskStack _stack;

		public SingleTask(IEnumerator task) {
			_task = task;
			_stack = new TaskStack(task);
		}

		public object Current { get { return _stack.Current; } }
		public bool MoveNext() { return _stack.MoveNext(); }
		public void Reset() { _stack = new TaskStack(_task); }
	}
}
