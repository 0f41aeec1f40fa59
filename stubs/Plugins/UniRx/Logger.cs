// Stand-in for UniRx's Logger (UniRx plug-in, namespace UniRx.Diagnostics): a named logger writing to UnityEngine.Debug.
namespace UniRx.Diagnostics {
	public class Logger {
		public string Name { get; private set; }

		public Logger(string loggerName) { Name = loggerName; }

		/// <summary>
		/// Writes straight to the Unity console; UniRx's Logger publishes to ObservableLogger
		/// instead.
		/// </summary>
		public virtual void Debug(object message) { UnityEngine.Debug.Log("[" + Name + "] " + message); }
		public virtual void Log(object message) { UnityEngine.Debug.Log("[" + Name + "] " + message); }
		public virtual void Warning(object message) { UnityEngine.Debug.LogWarning("[" + Name + "] " + message); }
		public virtual void Error(object message) { UnityEngine.Debug.LogError("[" + Name + "] " + message); }
		public virtual void Exception(System.Exception exception) { UnityEngine.Debug.LogException(exception); }
	}
}
