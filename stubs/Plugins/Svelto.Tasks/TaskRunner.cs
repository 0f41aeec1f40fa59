// Stand-in for Svelto.Tasks' TaskRunner (Svelto.Tasks plug-in; global namespace as the callers use it):
// runs tasks as coroutines on the hidden "TaskRunner" object (MonoTaskRunner), made again if it was destroyed.
using System.Collections;
using Svelto.Tasks;
using UnityEngine;

public class TaskRunner {
	private static TaskRunner _instance;
	private IRunner _runner;

	public static TaskRunner Instance { get { return _instance ?? (_instance = new TaskRunner()); } }

	public void Run(IEnumerator task) {
		if (_runner == null || GameObject.Find("TaskRunner") == null) _runner = new MonoTaskRunner();
		_runner.StartCoroutine(task);
	}

	public void RunManaged(IEnumerator task) { Run(task); }
}
