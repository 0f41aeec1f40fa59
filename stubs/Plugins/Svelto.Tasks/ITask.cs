// Stand-in for Svelto.Tasks' ITask and IRunner interfaces (Svelto.Tasks plug-in).
using System.Collections;

namespace Svelto.Tasks {
	// A job that starts on Execute and reports when it has ended (AsyncTask steps it).
	public interface ITask {
		bool isDone { get; }
		void Execute();
	}

	// Something that steps enumerator tasks (MonoTaskRunner on the frame loop, MultiThreadRunner on threads).
	public interface IRunner {
		bool paused { get; set; }
		void StartCoroutine(IEnumerator task);
		void StopAllCoroutines();
		void Destroy();
	}
}
