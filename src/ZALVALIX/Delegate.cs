using System;
using System.Collections;
using UnityEngine;

namespace ZALVALIX {
	public static class Delegate {
		/// <summary>
		/// Runs action once, seconds of real time later, as a coroutine of host, so it also runs while
		/// the game is paused at timeScale 0.
		/// </summary>
		public static void Schedule(MonoBehaviour host, float seconds, Action action) {
			host.StartCoroutine(Run(seconds, action));
		}

		private static IEnumerator Run(float seconds, Action action) {
			yield return new WaitForSecondsRealtime(seconds);
			action();
		}
	}
}
