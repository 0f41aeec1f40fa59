/*
 * Wraps an enumerator, passing Current, MoveNext and Reset through unchanged, and adds a progress
 * value read from the given function on every access. MoveNext is virtual, so subclasses can
 * change stepping.
 */
using System;
using System.Collections;

namespace Svelto.Tasks
{
	public class EnumeratorWithProgress : IEnumerator {

		private Func<float> _progressFunction;
		private IEnumerator _enumerator;

		public EnumeratorWithProgress(IEnumerator enumerator, Func<float> progressFunction) {
			_enumerator = enumerator;
			_progressFunction = progressFunction;
		}

		public float progress {
			get { return _progressFunction(); }
		}

		public object Current {
			get { return _enumerator.Current; }
		}

		public virtual bool MoveNext() {
			return _enumerator.MoveNext();
		}

		public void Reset() {
			_enumerator.Reset();
		}
	}
}
