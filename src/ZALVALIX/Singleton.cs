using UnityEngine;

namespace ZALVALIX {
	/// <summary>
	/// Keeps the component of type T that woke last in instance, so a reloaded scene's objects take
	/// over from the old ones.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
		public static T instance;

		protected virtual void Awake() {
			instance = this as T;
		}
	}
}
