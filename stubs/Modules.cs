// Stand-ins for Unity's modules that the game names: NavMesh (UnityEngine.AI), UI, scenes, the ads
// service (it only prints the placement asked for) and UnityEngine.Events. None of Unity is served here.
using System;
using System.Linq;
using UnityEngine;

namespace UnityEngine.AI {
	/// <summary>Walks its transform straight to its destination at speed, in game time, facing its way.</summary>
	public class NavMeshAgent : Behaviour {
		public float speed = 3.5f;
		public float angularSpeed = 120;
		private Vector3? destination;

		public bool SetDestination(Vector3 target) {
			destination = target;
			return true;
		}

		internal void Step(float dt) {
			var way = (destination ?? transform.position) - transform.position;
			way.y = 0;
			if (way.sqrMagnitude > 1e-6f) {
				transform.forward = way;
				transform.position += way.normalized * Math.Min(speed * dt, way.magnitude);
			}
		}
	}

	public struct NavMeshHit {
		public Vector3 position;
	}

	public static class NavMesh {
		public const int AllAreas = -1;

		/// <summary>The nearest point within maxDistance on the top of the colliders tagged "Ground".</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
			hit = default;
			bool found = false;
			foreach (var ground in Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.CompareTag("Ground"))) {
				var top = ground.max;
				var point = Host.Clamp(sourcePosition, new Vector3(ground.min.x, top.y, ground.min.z), top);
				if (Vector3.Distance(point, sourcePosition) <= maxDistance) {
					maxDistance = Vector3.Distance(point, sourcePosition);
					hit.position = point;
					found = true;
				}
			}
			return found;
		}
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Text : Behaviour {
		public string text = "";
		public Color color = Color.white;
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		/// <summary>Prints the name, destroys every object and has the host's builder build the scene.</summary>
		public static void LoadScene(string sceneName) {
			Console.WriteLine("[scene] " + sceneName);
			Host.Clear();
			Host.sceneBuilder?.Invoke(sceneName);
		}
	}
}

namespace UnityEngine.Advertisements {
	/// <summary>The ads service's stand-in: it shows nothing and only prints the placement asked for.</summary>
	public static class Advertisement {
		public static void Show(string placementId) => Console.WriteLine("[ad] " + placementId);
	}
}

namespace UnityEngine.Events {
	public class UnityEvent {
	}
}
