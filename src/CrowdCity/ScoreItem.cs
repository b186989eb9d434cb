/*
 * One leaderboard row bound to an IScoreable; CreateItem tints the row with its team color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CrowdCity {
    public class ScoreItem : MonoBehaviour {
        public Image render;
        public Text username;
        public Text score;
        public Text rank;

        public IScoreable iScoreable;

        public void CreateItem(string username, IScoreable iScoreable) {
            this.iScoreable = iScoreable;
            this.username.text = username;
            // The player's row, named "YOU", gets a team-colored background and white text; other
            // rows keep their background and use team-colored text.
            if (username == "YOU") {
                render.color = iScoreable.teamColor;
                this.username.color = rank.color = score.color = Color.white;
                return;
            }
            this.username.color = rank.color = score.color = iScoreable.teamColor;
        }
    }
}
