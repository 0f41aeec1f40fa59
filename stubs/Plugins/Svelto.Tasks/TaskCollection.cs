// Stand-in for Svelto.Tasks' TaskCollection, SerialTaskCollection and ParallelTaskCollection (Svelto.Tasks plug-in).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Svelto.Tasks {
	// A list of tasks (coroutines, enumerables, other collections) that is itself a coroutine. When it has run
	// to its end it calls onComplete and rewinds, so it can be run again.
	public abstract class TaskCollection : IEnumerator, IEnumerable {
		protected readonly List<object> tasks = new List<object>();
		public Action onComplete;

		public int registeredTasks { get { return tasks.Count; } }
		public object Current { get; protected set; }

		public void Add(IEnumerator task) { if (task != null) tasks.Add(task); }
		public void Add(IEnumerable task) { if (task != null) tasks.Add(task); }
		public void Add(TaskCollection task) { if (task != null) tasks.Add(task); }

		public IEnumerator GetEnumerator() { return this; }
		public abstract bool MoveNext();
		public abstract void Reset();

		protected bool Finish() {
			Reset();
			if (onComplete != null) onComplete();
			return false;
		}
	}

	// Runs its tasks one after another; a task's waits (WaitForSeconds, ...) are passed up to whoever runs it.
	public class SerialTaskCollection : TaskCollection {
		private int _index;
		private TaskStack _current;

		public override bool MoveNext() {
			while (_index < tasks.Count) {
				if (_current == null) _current = new TaskStack(tasks[_index]);
				if (_current.MoveNext()) {
					Current = _current.Current;
					return true;
				}
				_current = null;
				_index++;
			}
			return Finish();
		}

		public override void Reset() {
			_index = 0;
			_current = null;
			Current = null;
		}
	}

	// Steps all its tasks once a frame until every one has ended. A task waiting on something other than null
	// (WaitForSeconds, WWW, ...) has that wait done by the engine in a helper coroutine while the others go on.
	public class ParallelTaskCollection : TaskCollection {
		private class Slot {
			public TaskStack stack;
			public bool done;
			public bool waiting;
		}

		private readonly List<Slot> _slots = new List<Slot>();

		public override bool MoveNext() {
			while (_slots.Count < tasks.Count) _slots.Add(new Slot { stack = new TaskStack(tasks[_slots.Count]) });
			bool running = false;
			for (int i = 0; i < _slots.Count; i++) {
				Slot s = _slots[i];
				if (s.done) continue;
				if (!s.waiting) {
					if (!s.stack.MoveNext()) {
						s.done = true;
						continue;
					}
					if (s.stack.Current != null) {
						s.waiting = true;
						TaskRunner.Instance.Run(WaitFor(s.stack.Current, s));
					}
				}
				running = true;
			}
			Current = null;
			return running || _slots.Count < tasks.Count ? true : Finish();
		}

		public override void Reset() {
			_slots.Clear();
			Current = null;
		}

		private static IEnumerator WaitFor(object yielded, Slot slot) {
			yield return yielded;
			slot.waiting = false;
		}
	}
}
