// Stand-ins for the asset-store packages the game uses, none of them served here: Odin Inspector's
// attributes (Sirenix.OdinInspector), DOTween's DOScale (DG.Tweening) and Ultimate Joystick.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector {
	public class FoldoutGroupAttribute : Attribute {
		public FoldoutGroupAttribute(string groupName) { }
	}

	/// <summary>Marks a method the inspector offers as a button.</summary>
	public class ButtonAttribute : Attribute {
	}

	public class ReadOnlyAttribute : Attribute {
	}
}

namespace DG.Tweening {
	public static class ShortcutExtensions {
		/// <summary>Scales target evenly to endValue over duration seconds of game time, as DOTween does by default.</summary>
		public static void DOScale(this Transform target, float endValue, float duration) =>
			Host.Run(target.gameObject, Scale(target, endValue, duration));

		private static IEnumerator Scale(Transform target, float endValue, float duration) {
			var from = target.localScale;
			for (float t = 0; t < duration;) {
				yield return null;
				t += Time.deltaTime;
				target.localScale = from + (Vector3.one * endValue - from) * Math.Min(t / duration, 1);
			}
		}
	}
}

/// <summary>The on-screen sticks, read by name; the host sets where each is held.</summary>
public static class UltimateJoystick {
	private static readonly Dictionary<string, (float horizontal, float vertical)> sticks = new Dictionary<string, (float, float)>();

	public static void Set(string joystickName, float horizontal, float vertical) => sticks[joystickName] = (horizontal, vertical);
	public static float GetHorizontalAxis(string joystickName) => sticks.TryGetValue(joystickName, out var s) ? s.horizontal : 0;
	public static float GetVerticalAxis(string joystickName) => sticks.TryGetValue(joystickName, out var s) ? s.vertical : 0;
}
