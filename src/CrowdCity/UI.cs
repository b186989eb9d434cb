/*
 * Runs the match flow and the leaderboards. Start collects every Stranger, pauses time, shows the
 * start screen and builds two parallel row lists, one live and one for game over, over the same
 * IScoreables. Update re-ranks the live list once per real second, and StartGame unpauses. The
 * match ends when SubstractMob brings currentMob to zero, which zooms the camera and reports a
 * win, or when Player reports a loss. GameOver acts only on its first call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVALIX;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using Sirenix.OdinInspector;

namespace CrowdCity {
    public class UI : Singleton<UI> {
        public List<string> scenesList;
        public GameObject gameOverUI;
        public GameObject startUI;
        public Image gameOverLabel;
        public Sprite winLabel;
        public Sprite loseLabel;
        public RectTransform scoreHolder;
        public RectTransform goScoreHolder;
        public ScoreItem scoreItem;
        private List<Stranger> strangers;

        [SerializeField]
        private List<string> usernameList;
        private List<IScoreable> iScoreables;

        [Sirenix.OdinInspector.ReadOnly, SerializeField]
        private List<ScoreItem> scoreItems;
        [Sirenix.OdinInspector.ReadOnly, SerializeField]
        private List<ScoreItem> goScoreItems;

        private bool isGameOver;

        [ZALVALIX.ReadOnly]
        public int currentMob;

        private float lastUpdateTime;
        private const float updateFrequency = 1f;

        private void Update() {
            // Uses real time, so the board keeps refreshing while timeScale is 0.
            if (Time.realtimeSinceStartup > lastUpdateTime + updateFrequency) {
                scoreItems.ForEach(si => si.gameObject.SetActive(false));
                var topItems = scoreItems
                    .Where(s => s.iScoreable != null)
                    .OrderByDescending(si => si.iScoreable.score)
                    .Take(3);
                // Only the top three are shown, moved to the first sibling slots and ranked #1 to
                // #3.
                topItems.forEach((b, i) => {
                    b.transform.SetSiblingIndex(i);
                    b.gameObject.SetActive(true);
                    b.rank.text = "#" + (i + 1).ToString();
                    b.score.text = "X" + b.iScoreable.score.ToString();
                });
                lastUpdateTime = Time.realtimeSinceStartup;
            }
        }

        private void CreateScores() {
            iScoreables = new List<IScoreable>();
            iScoreables.Add(Player.instance);
            iScoreables.AddRange(strangers);

            // Index 0 is the player, labelled "YOU". Each stranger draws a random name that is
            // then removed, so no two strangers share one; the list needs at least one name left
            // for each stranger.
            for (int i = 0; i < iScoreables.Count; i++) {
                var reg = Instantiate(scoreItem, scoreHolder);
                var goReg = Instantiate(scoreItem, goScoreHolder);
                var rand = Random.Range(0, usernameList.Count);
                reg.CreateItem(i == 0 ? "YOU" : usernameList[rand], iScoreables[i]);
                // Reusing rand gives the game-over row the same name as the live row.
                goReg.CreateItem(i == 0 ? "YOU" : usernameList[rand], iScoreables[i]);
                if (i > 0) {
                    usernameList.RemoveAt(rand);
                }
                scoreItems.Add(reg);
                goScoreItems.Add(goReg);
            }
        }

        public void SubstractMob() {
            currentMob -= 1;
            if (currentMob <= 0) {
                StartCoroutine(ZoomCamera());
            }
        }

        private IEnumerator ZoomCamera() {
            float t = 0;
            while (t < 1) {
                // Unscaled time and real-time waits keep the zoom running at any timeScale. The
                // field of view goes from 60 to 20 in about 0.4 s, then the win is reported after
                // a half-second pause.
                t += Time.unscaledDeltaTime * 2.5f;
                Camera.main.fieldOfView = Mathf.Lerp(60f, 20f, t);
                yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
            }

            Camera.main.transform.GetChild(0).gameObject.SetActive(true);
            yield return new WaitForSecondsRealtime(.5f);
            GameOver(true);
        }

        void Start() {
            strangers = FindObjectsOfType<Stranger>().ToList();
            // Scaled time stays stopped until StartGame, which also halts strangers driven by
            // FixedUpdate.
            Time.timeScale = 0;
            startUI.SetActive(true);
            CreateScores();
        }

        public void GameOver(bool isWin) {
            if (isGameOver) {
                return;
            }
            isGameOver = true;
            // The scheduled callback ranks every row, not only the top three, then pauses time and
            // shows an ad.
            Delegate.Schedule(this, 0.2f, () => {
                goScoreItems
                    .Where(s => s.iScoreable != null)
                    .OrderByDescending(si => si.iScoreable.score)
                    .forEach((b, i) => {
                        b.transform.SetSiblingIndex(i);
                        b.gameObject.SetActive(true);
                        b.score.text = "X" + b.iScoreable.score.ToString();
                        b.rank.text = "#" + (i + 1).ToString();
                    });

                gameOverLabel.sprite = isWin ? winLabel : loseLabel;
                Time.timeScale = 0;
                Advertisement.Show("video");
                gameOverUI.SetActive(true);
            });
        }

        public void StartGame() {
            Time.timeScale = 1;
            startUI.SetActive(false);
        }

        public void Restart() {
            // Loads a random scene from scenesList, which may be the current one.
            int index = UnityEngine.Random.Range(0, scenesList.Count);
            SceneManager.LoadScene(scenesList[index]);
        }
    }
}
