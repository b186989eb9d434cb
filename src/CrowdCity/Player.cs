/*
 * Drives the joystick-controlled character and its grab-and-throw fights. Each frame Update turns
 * input into facing and state, applies walking velocity and reads taps. A grab calls BeLift on the
 * target and then Lift on the holder, which parents the target's rootBone under liftPoint; Throw
 * undoes this through the target's BeThrow. When carried, this character freezes, then flies,
 * lands, flips upright and returns to Idle. Touching Water credits the holder and ends the game as
 * a loss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using ZALVALIX;

namespace CrowdCity {
	public class Player: Singleton<Player>, ILiftable, IScoreable {
		[SerializeField] private Transform _liftPoint;
		[SerializeField] private Transform _rootBone;
		[SerializeField, ReadOnly] private Transform _pickingObject;
		[SerializeField] private Color _teamColor;
		private Rigidbody _Body;
		private ParticleSystem _VFX;
		private Animator _Animator;
		public enum State {
			Idle,
			Moving,
			Lifting,
			Flying
		}

		private Vector3 centerPoint;
		[SerializeField, ReadOnly] private State _state;
		public float moveSpeed = 1f;
		private float attackCD = 0.5f;

		private float lastAttackedTime;

		/// <summary>
		/// Per-point growth of local scale, shared with Stranger; OnTriggerEnter also uses it as
		/// the 0.1 s destroy delay.
		/// </summary>
		public const float SCALE_FACTOR = 0.1f;

		public Transform pickingObject {
			get {
				return _pickingObject;
			}
			set {
				_pickingObject = value;
			}
		}

		public Transform Transform
		{
			get
			{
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

		/// <summary>
		/// Runs after the target's BeLift, so the target already knows its lifter before its
		/// rootBone is parented under liftPoint.
		/// </summary>
		public void Lift(ILiftable obj) {
			pickingObject = obj.rootBone;
			obj.rootBone.transform.parent = liftPoint;
			Animator.SetBool("Picking", true);
		}

		public ILiftable lifting { get; set; }

		/// <summary>
		/// While Lifting, Rotate pins this transform to its parent's origin every frame, and the
		/// frozen Rigidbody keeps physics from moving it.
		/// </summary>
		public void BeLift(ILiftable obj) {
			lifting = obj;
			state = State.Lifting;
			VFX.gameObject.SetActive(false);
			Body.constraints = RigidbodyConstraints.FreezeRotation |
							   RigidbodyConstraints.FreezePositionX |
							   RigidbodyConstraints.FreezePositionY |
							   RigidbodyConstraints.FreezePositionZ;
		}

		public Color teamColor {
			get {
				return _teamColor;
			}
		}

		public Rigidbody Body {
			get {
				return _Body ?? (_Body = GetComponent<Rigidbody>());
			}
		}

		public ParticleSystem VFX {
			get {
				return _VFX ?? (_VFX = GetComponentInChildren<ParticleSystem>());
			}
		}

		private float stayedTime;

		public Animator Animator {
			get {
				return _Animator ?? (_Animator = GetComponentInChildren<Animator>());
			}
		}

		/// <summary>
		/// Each assignment reruns OnStateChanged, so callers compare first rather than set the
		/// state every frame.
		/// </summary>
		public State state {
			get {
				return _state;
			}
			set {
				_state = value;
				OnStateChanged(_state);
			}
		}

		private void OnStateChanged(State newState) {
			switch (newState) {
				case State.Idle:
					Animator.SetBool("Walking", false);
					Body.velocity = Vec3.set(Vector3.zero, float.NaN, Body.velocity.y, float.NaN);
					break;
				case State.Moving:
					Animator.SetBool("Walking", true);
					break;
				default:
					break;
			}
		}

		void Rotate() {
			if (state == State.Lifting) {
				transform.localRotation = Quaternion.identity;
				transform.localPosition = Vector3.zero;
				return;
			} else if (state == State.Flying) {
				return;
			}

			// Joystick axes feed the camera's local x and y; the vertical part is then dropped and
			// the result normalized, so facing follows the camera on the ground plane.
			Vector3 v = new Vector3(UltimateJoystick.GetHorizontalAxis("Player"), UltimateJoystick.GetVerticalAxis("Player"));
			// Dead zone: a squared length under 0.001, about 0.03 deflection, counts as no input.
			if (v.sqrMagnitude >= 0.001f) {
				Vector3 dir = Camera.main.transform.TransformDirection(v);
				dir.y = 0;
				dir.Normalize();

				transform.forward = dir;
				if (state != State.Moving) {
					state = State.Moving;
				}
			} else {
				if (state != State.Idle) {
					state = State.Idle;
				}
			}
		}

		public int score { get; set; }

		void Update() {
			Rotate();
			UpdateStateBehaviour();

			AttackCommand();
		}

		/// <summary>
		/// Called on the holder when the character it carried or threw drowns. Growth is skipped
		/// while carried or flying; otherwise scale 1.0 becomes 1.1.
		/// </summary>
		public void OnMortal() {
			score += 1;

			if (state != State.Lifting && state != State.Flying) {
				transform.localScale += Vector3.one * SCALE_FACTOR;
			}
		}

		/// <summary>
		/// GetComponent runs on pickingObject, which is the target's rootBone, so the target's
		/// ILiftable must sit on that transform.
		/// </summary>
		public void Throw() {
			Animator.SetBool("Attacking", false);
			Animator.SetBool("Picking", false);
			pickingObject.GetComponent<ILiftable>().BeThrow();
			pickingObject = null;
		}

		/// <summary>
		/// The throw is flat: 15 units per second along the holder's rootBone forward, with y
		/// zeroed.
		/// </summary>
		public void BeThrow() {
			var throwDirection = lifting.rootBone.transform.forward;
			Animator.enabled = true;
			Body.constraints = RigidbodyConstraints.None;
			state = State.Flying;
			transform.parent = null;

			var velocity = throwDirection * 15f;
			velocity.y = 0;
			Body.velocity = velocity;
		}

		/// <summary>
		/// Reached after 0.25 s of ground contact while Flying. It clears lifting, so a later
		/// drowning credits nobody and the flip is not started again.
		/// </summary>
		private void WakeUp() {
			Animator.enabled = true;
			Body.velocity = Vector3.zero;
			stayedTime = 0;
			VFX.gameObject.SetActive(true);
			lifting = null;
			StartCoroutine(Flip());
		}

		/// <summary>
		/// t grows by 2.5 per second of scaled time, so the turn toward a -90 degree yaw lasts
		/// about 0.4 s before rotation-only constraints return.
		/// </summary>
		private IEnumerator Flip() {
			float t = 0;
			Quaternion rot = transform.rotation;
			Quaternion tg = Quaternion.Euler(Vector3.up * -90);

			while(t < 1) {
				transform.rotation = Quaternion.Slerp(rot, tg, t);
				t += Time.deltaTime * 2.5f;
				yield return null;
			}

			state = State.Idle;
			Body.constraints = RigidbodyConstraints.FreezeRotation;
		}

		void OnCollisionStay(Collision col) {
			if (col.gameObject.CompareTag("Ground")) {
				// stayedTime sums deltaTime over contact frames and is reset only in WakeUp.
				if (state == State.Flying && lifting != null) {
					stayedTime += Time.deltaTime;
					if (stayedTime >= 0.25f) {
						WakeUp();
					}
				}
			}
		}

		/// <summary>
		/// If this character never landed, lifting still names the last holder, so that holder
		/// scores.
		/// </summary>
		private void OnTriggerEnter(Collider col) {
			if (col.gameObject.CompareTag("Water")) {
				Destroy(gameObject, SCALE_FACTOR);
				lifting?.OnMortal();
				enabled = false;
				UI.instance.GameOver(false);
			}
		}

		private bool IsAnyTouchDown() {
			return Input.touches.Any(t => t.phase == TouchPhase.Began);
		}

		/// <summary>
		/// A grab needs two taps within 0.25 s and at least 0.5 s since the last attack. A double
		/// tap while already holding someone throws them. Only a free body is grabbed.
		/// </summary>
		void AttackCommand() {
			if (state == State.Flying) {
				return;
			}
			if (Input.GetMouseButtonDown(0) || IsAnyTouchDown()) {
				if (state == State.Lifting) {
					// While carried, each tap has an even chance to make the holder throw this
					// character, which comes back here as BeThrow.
					var shouldThrow = UnityEngine.Random.Range(0, 100) < 50;
					if (shouldThrow == true && lifting != null) {
						lifting.Throw();
						Body.velocity = Vector3.zero;
					}
				} else {
					// lastClickedTime updates on every tap, so three quick taps count as two
					// double taps.
					var offset = Time.realtimeSinceStartup - lastClickedTime;
					lastClickedTime = Time.realtimeSinceStartup;
					if (offset <= 0.25f) {
						if (!Animator.GetBool("Attacking") && lastAttackedTime + attackCD < Time.realtimeSinceStartup &&
							!Animator.GetBool("Picking")) {
							Animator.SetBool("Attacking", true);
							lastAttackedTime = Time.realtimeSinceStartup;
							// Searches layer 10 within 4 units. The loop stops at the first
							// collider not named like this object, so only that one is tried even
							// if others nearby are free.
							Collider[] colliders = Physics.OverlapSphere(transform.position, physicRadius, 1 << 10);
							if (colliders != null && colliders.Length > 0) {
								foreach (var col in colliders) {
									if (col.gameObject.name == gameObject.name) {
										continue;
									}
									var iLift = col.gameObject.GetComponent<ILiftable>();
									if (iLift != null && iLift.rootBone.transform.parent == null && iLift.pickingObject == null) {
										iLift.BeLift(this);
										Lift(iLift);
									}
									break;
								}
							}
							if (pickingObject == null) {
								Animator.SetBool("Attacking", false);
							}
						} else if (Animator.GetBool("Picking") && pickingObject != null) {
							Throw();
						}
					}
				}
			}
		}

		public void AttackCompleteCallback() {
		}

		private float lastClickedTime;
		private float lastCollisionTime;
		private const float checkInterval = 0.15f;
		private const float physicRadius = 4f;

		private void FixedUpdate() {
			if (Time.realtimeSinceStartup > lastCollisionTime + checkInterval) {
				lastCollisionTime = Time.realtimeSinceStartup;
				CheckCollision();
			}
		}

		private void CheckCollision() {
			var collideds = Physics.OverlapSphere(transform.position, physicRadius, 1 << 10);
			foreach (var ci in collideds) {
			}
		}

		private void UpdateStateBehaviour() {
			switch (state) {
				case State.Idle:
					break;
				case State.Moving:
					// While Moving, velocity is rewritten each frame from facing and moveSpeed.
					Body.velocity = transform.forward * moveSpeed;
					break;
				default:
					break;
			};
		}
	}
}
