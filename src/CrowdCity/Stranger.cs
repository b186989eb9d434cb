/*
 * AI rival that wanders through AutoMove and fights through the same ILiftable hand-off as Player.
 * Each physics step it either stays pinned while carried (stopAction), or wanders and checks for
 * nearby bodies. Once its attack cooldown has passed, it throws what it holds or tries a grab. A
 * disabled NavMeshAgent marks it as carried or airborne until it lands and WakeUp re-enables
 * wandering. Start counts it in UI.currentMob and drowning subtracts it, which drives the win
 * condition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using ZALVALIX;
using Sirenix.OdinInspector;

namespace CrowdCity {
	public class Stranger : AutoMove, ILiftable, IScoreable {
		[SerializeField] private Transform _liftPoint;
		[SerializeField] private Transform _rootBone;
		[SerializeField, ZALVALIX.ReadOnly] private Transform _pickingObject;
		[SerializeField] private Color _teamColor;

		public Transform pickingObject {
			get {
				return _pickingObject;
			}
			set {
				_pickingObject = value;
			}
		}

		private bool stopAction;
		private float stayedTime;
		public int score { get; set; }

		public Color teamColor {
			get {
				return _teamColor;
			}
		}

		/// <summary>
		/// Inspector button: gives every child skinned mesh its own material in teamColor.
		/// </summary>
		[Button]
		private void GenerateColor() {
			var skins = GetComponentsInChildren<SkinnedMeshRenderer>();
			skins.forEach(sm => {
				var newMat = new Material(sm.material);
				newMat.color = teamColor;
				sm.material = newMat;
			});
		}

		/// <summary>
		/// Inspector button: copies the first skin's shared material color back into _teamColor.
		/// </summary>
		[Button]
		private void InverseColor() {
			var skins = GetComponentsInChildren<SkinnedMeshRenderer>();
			_teamColor = skins[0].sharedMaterial.color;
		}

		public Transform Transform {
			get {
				return transform;
			}
		}

		public Transform liftPoint {
			get {
				return _liftPoint;
			}
		}

		public Transform rootBone {
			get {
				return _rootBone;
			}
		}

		public void Lift(ILiftable obj) {
			pickingObject = obj.rootBone;
			obj.rootBone.transform.parent = liftPoint;
			Animator.SetBool("Picking", true);
		}

		public ILiftable lifting { get; set; }

		/// <summary>
		/// OnCollisionStay and StrangerAction read the disabled agent as not walking; stopAction
		/// makes FixedUpdate pin the body to its new parent.
		/// </summary>
		public void BeLift(ILiftable lifter) {
			lifting = lifter;
			stopAction = true;
			navMeshAgent.enabled = false;
			Body.constraints =  RigidbodyConstraints.FreezeRotation | 
								RigidbodyConstraints.FreezePositionX |
								RigidbodyConstraints.FreezePositionY |
								RigidbodyConstraints.FreezePositionZ;
		}

		public void BeThrow() {
			var throwDirection = lifting.rootBone.transform.forward;
			Animator.enabled = true;
			Body.constraints = RigidbodyConstraints.None;
			// Clearing stopAction lets FixedUpdate resume, but the agent stays off, so
			// StrangerAction does nothing until Flip re-enables it.
			stopAction = false;
			transform.parent = null;

			var velocity = throwDirection * 15f;
			velocity.y = 0;
			Body.velocity = velocity;
		}

		protected override void Start() {
			base.Start();
			Animator.SetBool("Walking", true);
			UI.instance.currentMob++;
		}

		private void WakeUp() {
			lifting = null;
			Animator.enabled = true;
			Body.velocity = Vector3.zero;
			stayedTime = 0;
			StartCoroutine(Flip());
		}

		private IEnumerator Flip() {
            float t = 0;
            Quaternion rot = transform.rotation;
            Quaternion tg = Quaternion.Euler(Vector3.up * -90);

            while (t < 1) {
                transform.rotation = Quaternion.Slerp(rot, tg, t);
                t += Time.deltaTime * 2.5f;
                yield return null;
            }

            // Resets the wandering state so MoveRandom picks a new target straight away instead of
            // resuming the pre-throw one.
            lastMovedTime = Time.realtimeSinceStartup;
            destintaion = Vector3.zero;
            navMeshAgent.enabled = true;
            Body.constraints = RigidbodyConstraints.FreezeRotation;

			MoveRandom();
		}

		/// <summary>
		/// A disabled agent means carried or thrown. 0.25 s of ground contact wakes the rival, once.
		/// </summary>
		void OnCollisionStay(Collision col) {
			if (col.gameObject.CompareTag("Ground")) {
				if (!navMeshAgent.enabled && lifting != null) {
					stayedTime += Time.deltaTime;
					if (stayedTime >= 0.25f) {
						WakeUp();
					}
				}
			}
		}

		private void OnTriggerEnter(Collider col) {
			if (col.gameObject.CompareTag("Water")) {
				Destroy(gameObject, 0.1f);
				lifting?.OnMortal();
				enabled = false;
				UI.instance.SubstractMob();
			}
		}

		private void StrangerAction() {
			if (navMeshAgent.enabled) {
				MoveRandom();
			}
		}

		private void AttackCommand() {
			// The cooldown clock restarts on every call, even when the attack below is skipped.
			lastAttackedTime = Time.realtimeSinceStartup;
			if (!Animator.GetBool("Attacking") && !Animator.GetBool("Picking")) {
				Animator.SetBool("Attacking", true);
				lastAttackedTime = Time.realtimeSinceStartup;
				Collider[] colliders = Physics.OverlapSphere(transform.position, physicRadius, 1 << 10);
				if (colliders != null && colliders.Length > 0) {
					// As in Player, only the first collider not named like this object is tried.
					foreach (var col in colliders) {
						if (col.gameObject.name == gameObject.name) {
							continue;
						}
						var iLift = col.gameObject.GetComponent<ILiftable>();
						if (iLift != null && iLift.rootBone.transform.parent == null && iLift.pickingObject == null) {
							iLift.BeLift(this);
							Lift(iLift);
							lastPickingTime = Time.realtimeSinceStartup;
						}
						break;
					}
				}
				if (pickingObject == null) {
					Animator.SetBool("Attacking", false);
				}
			}
		}

		private void GetVision() {
			// A grab sets lastAttackedTime, so the held body is thrown about attackCD (1 s) later.
			if (lastAttackedTime + attackCD > Time.realtimeSinceStartup) {
				return;
			}
			if (Animator.GetBool("Picking") && pickingObject != null) {
				Throw();
				return;
			}
			var vision = Physics.OverlapSphere(transform.position, 1f, 1 << 10);
			// Needs more than one collider on layer 10 within 1 unit before it tries a 2-unit
			// grab.
			if (vision != null && vision.Length > 1) {
				AttackCommand();
			}
		}

		public void OnMortal() {
			score += 1;
			// Unlike Player, growth also applies while carried or flying.
			transform.localScale += Vector3.one * Player.SCALE_FACTOR;
		}

		public void Throw() {
			Animator.SetBool("Attacking", false);
			Animator.SetBool("Picking", false);
			pickingObject.GetComponent<ILiftable>().BeThrow();
			pickingObject = null;
		}

		private float attackCD = 1;
		private float throwTime = 2;

		private float lastCollisionTime;
		private const float checkInterval = 0.15f;
		private const float physicRadius = 2f;
		private float lastAttackedTime;
		private float lastPickingTime;

		private void FixedUpdate() {
			if (stopAction) {
				// Reset on each carried step, so the cooldown only starts counting once the rival
				// is released.
				lastAttackedTime = Time.realtimeSinceStartup;
				// Pinned to its parent's origin on each step while carried.
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				return;
			}
			StrangerAction();
			GetVision();
		}
    }
}
