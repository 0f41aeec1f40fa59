/*
 * Lets a coroutine wait on a WWW request: MoveNext stays true until the request is done, and
 * Current is the request.
 */
using System.Collections;
using UnityEngine;

public class WWWEnumerator : IEnumerator {

	private WWW _www;

	public WWWEnumerator(WWW www) {
		_www = www;
	}

	public object Current {
		get { return _www; }
	}

	public bool MoveNext() {
		return !_www.isDone;
	}

	public void Reset() {
	}
}
