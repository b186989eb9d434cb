using UnityEngine;
using UnityEngine.AI;

namespace ZALVALIX {
	public static class AI {
		/// <summary>
		/// The NavMesh point nearest to the agent's position + offset × radius, sampled within radius;
		/// Vector3.zero, read as "no destination", where none is found.
		/// </summary>
		public static Vector3 RandomNavmeshLocation(NavMeshAgent agent, Vector3 offset, float radius) {
			NavMeshHit hit;
			if (NavMesh.SamplePosition(agent.transform.position + offset * radius, out hit, radius, NavMesh.AllAreas)) {
				return hit.position;
			}
			return Vector3.zero;
		}
	}
}
