// Stand-in for Svelto.Tasks' task stepping (Svelto.Tasks plug-in): runs one task, entering the enumerators it yields.
using System.Collections;
using System.Collections.Generic;

namespace Svelto.Tasks {
	// A yielded IEnumerator/IEnumerable (a nested coroutine or task collection) is run to its end before its
	// parent goes on; any other yielded value (null, WaitForSeconds, WWW, ...) is a wait, left in Current.
	internal class TaskStack {
		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		public object Current;

		public TaskStack(object task) {
			IEnumerator e = ToEnumerator(task);
			if (e != null) _stack.Push(e);
		}

		internal static IEnumerator ToEnumerator(object o) {
			if (o is IEnumerator) return (IEnumerator)o;
			if (o is IEnumerable && !(o is string)) return ((IEnumerable)o).GetEnumerator();
			return null;
		}

		public bool MoveNext() {
			while (_stack.Count > 0) {
				IEnumerator top = _stack.Peek();
				if (!top.MoveNext()) {
					_stack.Pop();
					continue;
				}
				IEnumerator nested = ToEnumerator(top.Current);
				if (nested != null && nested != top) {
					_stack.Push(nested);
					continue;
				}
				Current = top.Current;
				return true;
			}
			Current = null;
			return false;
		}
	}
}
