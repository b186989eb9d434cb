using UnityEngine;

namespace CrowdCity {
	/// <summary>A body that can lift others and be lifted, thrown and credited with a drowning.</summary>
	public interface ILiftable {
		Transform rootBone { get; }
		Transform pickingObject { get; }
		void BeLift(ILiftable lifter);
		void BeThrow();
		void Throw();
		void OnMortal();
	}
}
