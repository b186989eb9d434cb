using UnityEngine;

namespace CrowdCity {
	/// <summary>An entry on the score boards.</summary>
	public interface IScoreable {
		int score { get; }
		Color teamColor { get; }
	}
}
