using UnityEngine;

namespace ZALVALIX {
	public static class Vec3 {
		/// <summary>v with each coordinate that is not NaN put in its place.</summary>
		public static Vector3 set(Vector3 v, float x, float y, float z) {
			if (!float.IsNaN(x)) v.x = x;
			if (!float.IsNaN(y)) v.y = y;
			if (!float.IsNaN(z)) v.z = z;
			return v;
		}
	}
}
