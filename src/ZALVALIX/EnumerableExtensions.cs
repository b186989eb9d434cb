using System;
using System.Collections.Generic;

namespace ZALVALIX {
	public static class EnumerableExtensions {
		public static void forEach<T>(this IEnumerable<T> items, Action<T> action) {
			foreach (var item in items) {
				action(item);
			}
		}

		/// <summary>Also hands on each item's index, counted from 0.</summary>
		public static void forEach<T>(this IEnumerable<T> items, Action<T, int> action) {
			int i = 0;
			foreach (var item in items) {
				action(item, i++);
			}
		}
	}
}
