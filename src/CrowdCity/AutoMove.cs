/*
 * Base wandering behaviour for NavMeshAgent characters. MoveRandom, which a subclass calls again
 * and again, keeps one target in destintaion. It picks a new target when none is set and drops the
 * target once it is reached or stale. Start copies the speed settings into the agent and gives the
 * renderer its own material copy. Subclasses share destintaion and lastMovedTime so they can
 * restart wandering.
 */
using UnityEngine;
using UnityEngine.AI;
using ZALVALIX;
using Sirenix.OdinInspector;

namespace CrowdCity {
    public class AutoMove : MonoBehaviour {
        public float moveRadius = 5f;
        public float moveSpeed = 1f;
        [Range(0, 360)]
        public float rotateSpeed = 120f;
        public float joinTeamMoveSpeed = 0;

        public enum MoveType {
            XZ,
            ZX
        }

        private const float minRadius = -1f;
        private const float maxRadius = 1f;

        /// <summary>
        /// Vector3.zero stands for no current target, and MoveRandom treats it as the signal to
        /// choose another.
        /// </summary>
        [SerializeField, ZALVALIX.ReadOnly] protected Vector3 destintaion;
        private Animator _Animator;
        public Animator Animator {
            get {
                return _Animator ?? (_Animator = GetComponentInChildren<Animator>());
            }
        }

        private NavMeshAgent _navMeshAgent;

        public NavMeshAgent navMeshAgent {
            get {
                return _navMeshAgent ?? (_navMeshAgent = GetComponent<NavMeshAgent>());
            }
        }

        private Rigidbody _Body;
        public Rigidbody Body {
            get {
                return _Body ?? (_Body = GetComponent<Rigidbody>());
            }
        }

        private SkinnedMeshRenderer _skinnedMeshRenderer;
        public SkinnedMeshRenderer skinnedMeshRenderer {
            get {
                return _skinnedMeshRenderer ?? (_skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>());
            }
        }

        /// <summary>
        /// Real time when the current target was chosen, compared against timeOut (5 s).
        /// </summary>
        protected float lastMovedTime;
        private const float timeOut = 5;

        protected virtual void Start() {
            navMeshAgent.angularSpeed = rotateSpeed;
            navMeshAgent.speed = moveSpeed;

            var newMat = new Material(skinnedMeshRenderer.material);
            skinnedMeshRenderer.material = newMat;
        }

        /// <summary>
        /// Must be called every frame or physics step. Example: a target chosen at 10 s and never
        /// reached within 1 unit is cleared once real time passes 15 s, and the next call picks a
        /// new one.
        /// </summary>
        protected void MoveRandom() {
            if (destintaion == Vector3.zero) {
                lastMovedTime = Time.realtimeSinceStartup;
                destintaion = AI.RandomNavmeshLocation(navMeshAgent, new Vector3(
                    Random.Range(minRadius, maxRadius),
                    Random.Range(minRadius, maxRadius),
                    Random.Range(minRadius, maxRadius)), moveRadius);

                navMeshAgent.SetDestination(destintaion);
            }

            if (Vector3.Distance(transform.position, destintaion) < 1f) {
                destintaion = Vector3.zero;
            }

            if (Time.realtimeSinceStartup > lastMovedTime + timeOut) {
                destintaion = Vector3.zero;
            }
        }
    }
}
