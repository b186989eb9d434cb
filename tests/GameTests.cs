// One test for each part of play, then the rules that play rests on, all through the example's
// scene, the stand-in's frames and the commands a player types.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CrowdCity;
using DI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so the constructor reloads the game before every
/// test. The assembly attribute keeps tests from running in parallel, because they all share static
/// state such as Time.timeScale, Player.instance and the console writer.
/// </summary>
public class GameTests {
	/// <summary>
	/// Captures everything written to the console. Tests read it for the ad message and for the
	/// scene name printed on restart.
	/// </summary>
	private readonly StringWriter output = new StringWriter();

	public GameTests() {
		// Redirected before loading, so output from the load itself is captured as well.
		System.Console.SetOut(output);
		// Seeding UnityEngine.Random before the load makes its draws repeat the same sequence in
		// every test.
		Random.InitState(5);
		Game.Load();
	}

	private static Player Hero => Player.instance;
	/// <summary>
	/// First throws if no Stranger has that name, for example once that rival has drowned and been
	/// destroyed.
	/// </summary>
	private static Stranger Rival(string name) => Object.FindObjectsOfType<Stranger>().First(s => s.gameObject.name == name);
	/// <summary>
	/// Height comes last, so Place(Hero, 0, 0, 3) puts the hero 3 units above the origin.
	/// </summary>
	private static void Place(Component c, float x, float z, float y = 0) => c.transform.position = new Vector3(x, y, z);

	/// <summary>Starts the round, waits out the first second and puts Rival1 at (x, 0, z), the hero at the origin.</summary>
	private static Stranger StartWithRival1At(float x, float z) {
		Do("click start", "wait 1");
		var rival = Rival("Rival1");
		Place(rival, x, z);
		return rival;
	}

	private static void Do(params string[] commands) {
		// Any non-empty reply from Game.Run fails the assertion with that text, and the remaining
		// commands are not run.
		foreach (var command in commands) Assert.Equal("", Game.Run(command));
	}

	/// <summary>
	/// Returns rows in child order, and ranks are checked against that order.
	/// </summary>
	private static List<ScoreItem> Rows(Transform board) =>
		Enumerable.Range(0, board.childCount).Select(i => board.GetChild(i).GetComponent<ScoreItem>()).ToList();

	[Fact]
	public void RoundStartsPausedWithBothBoardsAndStartGameRunsIt() {
		var ui = UI.instance;
		// A time scale of 0 means the freshly loaded round is paused.
		Assert.Equal(0, Time.timeScale);
		Assert.True(ui.startUI.activeSelf);
		var board = Rows(ui.scoreHolder);
		var over = Rows(ui.goScoreHolder);
		Assert.Equal(new[] { "YOU", "YOU" }, new[] { board[0].username.text, over[0].username.text });
		Assert.Equal(Hero.teamColor, board[0].render.color);
		Assert.Equal(Color.white, board[0].rank.color);
		var rivals = Object.FindObjectsOfType<Stranger>();
		// Rival rows must follow in the same order as FindObjectsOfType returns the rivals.
		Assert.Equal(rivals.Select(r => r.teamColor), board.Skip(1).Select(b => b.username.color));
		Assert.Equal(board.Select(b => b.username.text), over.Select(b => b.username.text));
		// Four distinct names: the hero plus three rivals.
		Assert.Equal(4, board.Select(b => b.username.text).Distinct().Count());

		Do("click start");
		Assert.Equal(1, Time.timeScale);
		Assert.False(ui.startUI.activeSelf);
	}

	[Fact]
	public void TheStickSteersTheHeroCameraRelativeAndReleasingItIdles() {
		Do("click start", "stick 0 1", "wait 0.5");
		Assert.Equal(Player.State.Moving, Hero.state);
		Assert.True(Hero.Animator.GetBool("Walking"));
		// Pushing forward for 0.5 s should land near z 2.5, roughly 5 units per second. The range
		// allows for frame steps.
		Assert.InRange(Hero.transform.position.z, 2.3f, 2.6f);
		Do("stick 1 0", "wait 0.1");
		// 0.1 s is enough for the hero to turn fully to face +x.
		Assert.InRange(Hero.transform.forward.x, 0.99f, 1.01f);

		// Raising the hero 3 units shows that a near-zero stick zeroes only the horizontal
		// velocity, while gravity still pulls it down.
		Place(Hero, 0, 0, 3);
		Do("stick 0.02 0.02", "wait 0.02");
		Assert.Equal(Player.State.Idle, Hero.state);
		Assert.False(Hero.Animator.GetBool("Walking"));
		Assert.Equal((0f, 0f), (Hero.Body.velocity.x, Hero.Body.velocity.z));
		Assert.True(Hero.Body.velocity.y < 0);
	}

	[Fact]
	public void ADoubleTapLiftsARivalTheNextThrowsItAndItWalksAgain() {
		var rival = StartWithRival1At(0, 12);
		// This first double tap comes while the rival is 12 units away, out of reach. The wait
		// separates it from the grab that follows.
		Do("tap", "tap", "wait 0.6");
		Place(rival, 0, 2);
		Do("tap", "tap", "wait 0.1");
		Assert.Equal(Hero.liftPoint, rival.transform.parent);
		Assert.Equal(Hero.liftPoint.position, rival.transform.position);
		// The agent is disabled so the carried body follows the lift point rather than the nav
		// mesh.
		Assert.False(rival.navMeshAgent.enabled);

		Do("wait 0.3", "tap", "tap");
		Assert.Null(rival.transform.parent);
		// The throw sets velocity to exactly 15 times the hero's facing.
		Assert.Equal(Hero.transform.forward * 15, rival.Body.velocity);
		Do("wait 2");
		Assert.True(rival.navMeshAgent.enabled);
		// The rival started near z 2, so being past z 10 shows it flew before the agent came back
		// on.
		Assert.True(rival.transform.position.z > 10);
	}

	[Fact]
	public void RivalsRoamAndOneLiftsAndThrowsTheHeroWhoGetsControlBack() {
		var roamer = Rival("Rival2");
		var start = roamer.transform.position;
		Do("click start", "wait 1");
		Assert.True(Vector3.Distance(start, roamer.transform.position) > 1);
		// The field name is read by reflection, spelled as the class declares it. A y of 0 puts
		// the roam target on the ground plane.
		Assert.Equal(0, ((Vector3)Game.Field(roamer, "destintaion").GetValue(roamer)).y);

		var rival = Rival("Rival1");
		// No tap is sent: a rival within 1 unit lifts the hero on its own.
		Place(rival, 0, 1);
		Do("wait 0.1");
		Assert.Equal(Player.State.Lifting, Hero.state);
		Assert.Equal(rival.liftPoint, Hero.transform.parent);
		Assert.False(Hero.VFX.gameObject.activeSelf);
		// Lifting lasts about a second before the throw, and flying lasts under 2 s before the
		// hero is idle again.
		Do("wait 1.2");
		Assert.Equal(Player.State.Flying, Hero.state);
		Assert.Null(Hero.transform.parent);
		Do("wait 2");
		Assert.Equal(Player.State.Idle, Hero.state);
		Assert.True(Hero.VFX.gameObject.activeSelf);
	}

	[Fact]
	public void ADrownedRivalCreditsItsLifterAndTheLiveBoardRanksTheTopThree() {
		Do("click start", "wait 1");
		Place(Hero, 0, 15);
		Place(Rival("Rival1"), 0, 17);
		// Two double taps grab the rival and throw it from z 15. Within 2.5 s it drowns and is
		// destroyed.
		Do("tap", "tap", "tap", "tap", "wait 2.5");
		Assert.Equal(2, Object.FindObjectsOfType<Stranger>().Length);
		Assert.Equal(2, UI.instance.currentMob);
		Assert.Equal(1, Hero.score);
		// Scale 1.1 after one point means each point adds 0.1 to the hero's starting scale of 1.
		Assert.Equal(1.1f, Hero.transform.localScale.x, 0.001f);
		var shown = Rows(UI.instance.scoreHolder).Where(r => r.gameObject.activeSelf).ToList();
		// The live board shows only the top three of the four rows.
		Assert.Equal(3, shown.Count);
		Assert.Equal(("#1", "YOU", "X1"), (shown[0].rank.text, shown[0].username.text, shown[0].score.text));
		Assert.Equal("#3", shown[2].rank.text);
	}

	[Fact]
	public void DrowningTheLastRivalZoomsRanksAndShowsTheWin() {
		Do("click start", "wait 1");
		var rivals = Object.FindObjectsOfType<Stranger>();
		rivals[1].score = 2;
		// All three rivals are moved to x 30, where they drown without being lifted, so nobody is
		// credited.
		for (int i = 0; i < 3; i++) Place(rivals[i], 30, i * 10);
		Do("wait 1.3");
		// The camera zoom and its child effect appear before the game-over screen, which follows a
		// second later.
		Assert.Equal(20, Camera.main.fieldOfView);
		Assert.True(Camera.main.transform.GetChild(0).gameObject.activeSelf);
		Do("wait 1");
		var ui = UI.instance;
		Assert.Equal(ui.winLabel, ui.gameOverLabel.sprite);
		Assert.Equal(0, Time.timeScale);
		Assert.True(ui.gameOverUI.activeSelf);
		Assert.Contains("[ad] video", output.ToString());
		var rows = Rows(ui.goScoreHolder);
		Assert.Equal(new[] { "#1", "#2", "#3", "#4" }, rows.Select(r => r.rank.text));
		// The rival given 2 points outranks the hero and the others, who all have 0.
		Assert.Equal(("X2", rivals[1].teamColor), (rows[0].score.text, rows[0].username.color));
	}

	[Fact]
	public void TheHeroDrownedLosesAndTheRivalsDrownedAfterDoNotMakeItAWin() {
		Do("click start", "wait 1");
		Place(Hero, 30, 0);
		for (int i = 1; i <= 3; i++) Place(Rival("Rival" + i), -30, i * 10);
		// The hero at x 30 and every rival at x -30 all drown. The hero's loss decides the label
		// even though no rivals remain.
		Do("wait 3");
		var ui = UI.instance;
		Assert.Equal(0, ui.currentMob);
		Assert.Equal(ui.loseLabel, ui.gameOverLabel.sprite);
		Assert.True(ui.gameOverUI.activeSelf);
		Assert.Equal(0, Time.timeScale);
	}

	[Fact]
	public void RestartLoadsAListedSceneWithANewPausedRound() {
		var old = UI.instance;
		var build = Host.sceneBuilder;
		// The scene builder is wrapped so the reloaded scene gets three fixed rival names.
		Host.sceneBuilder = s => { build(s); Game.Field(UI.instance, "usernameList").SetValue(UI.instance, new List<string> { "Mia", "Leo", "Ava" }); };
		Do("click start", "click restart");
		// The restart prints the scene name as its second word.
		Assert.Contains(output.ToString().Split(' ', '\n')[1], old.scenesList);
		Assert.NotSame(old, UI.instance);
		Assert.Single(Object.FindObjectsOfType<Player>());
		Assert.Equal(0, Time.timeScale);
		Assert.True(UI.instance.startUI.activeSelf);
		// The names are sorted because the row order is not fixed.
		Assert.Equal(new[] { "Ava", "Leo", "Mia" }, Rows(UI.instance.scoreHolder).Skip(1).Select(r => r.username.text).OrderBy(n => n));
	}

	[Fact]
	public void TheShopListsItsItemsOpensAndShrinksAway() {
		var shop = Object.FindObjectsOfType<PurchaseManager>()[0];
		var data = (List<PurchaseManager.PurchaseData>)Game.Field(shop, "purchaseDatas").GetValue(shop);
		var items = Enumerable.Range(0, shop.purchaseHolder.childCount).Select(i => shop.purchaseHolder.GetChild(i).GetComponent<PurchaseItem>());
		// The shop builds one item per purchase entry, in the same order.
		Assert.Equal(data.Select(d => (d.render, d.description, d.prize)), items.Select(i => (i.render.sprite, i.description.text, i.prize)));
		Do("click shop");
		Assert.True(shop.root.activeSelf);
		// The round is started first so the waits run at time scale 1. The shrink takes about 0.4
		// s, and the root stays active until it ends.
		Do("click start", "click close", "wait 0.2");
		Assert.InRange(shop.transform.localScale.x, 0.2f, 0.5f);
		Assert.True(shop.root.activeSelf);
		Do("wait 0.2");
		Assert.Equal(Vector3.zero, shop.transform.localScale);
		Assert.False(shop.root.activeSelf);
		Do("click shop");
		// Reopening the shop restores full scale.
		Assert.Equal(Vector3.one, shop.transform.localScale);
	}

	[Fact]
	public void InspectorButtonsColourARivalsSkinAndReadItsColourBack() {
		var rival = Rival("Rival1");
		var before = rival.skinnedMeshRenderer.material;
		Do("button Rival1 GenerateColor");
		// GenerateColor gives the skin a new material whose colour is the team colour.
		Assert.NotSame(before, rival.skinnedMeshRenderer.material);
		Assert.Equal(rival.teamColor, rival.skinnedMeshRenderer.material.color);
		var color = new Color(0.1f, 0.2f, 0.3f);
		rival.skinnedMeshRenderer.material.color = color;
		Do("button Rival1 InverseColor");
		// InverseColor copies the material colour back into teamColor.
		Assert.Equal(color, rival.teamColor);
	}

	[Fact]
	public void SingleTapsAndADoubleTapInsideTheCooldownGrabNobody() {
		var rival = StartWithRival1At(0, 2);
		// Taps 0.3 s apart do not pair into a double tap.
		Do("tap", "wait 0.3", "tap");
		Assert.Null(Hero.pickingObject);
		Do("tap");
		Assert.Equal(rival.transform, Hero.pickingObject);
		// A double tap right after the grab leaves the hero holding nothing and the rival
		// unparented.
		Do("tap", "tap");
		Assert.Null(Hero.pickingObject);
		Assert.Null(rival.transform.parent);
	}

	[Fact]
	public void NobodyGrabsABodyThatIsCarryingOrCarried() {
		StartWithRival1At(0, 2);
		Do("tap", "tap");
		Place(Rival("Rival2"), 0.5f, 0);
		Do("wait 0.2");
		// A hero who is carrying a rival cannot be grabbed by another rival.
		Assert.Null(Rival("Rival2").pickingObject);
		Assert.Null(Hero.transform.parent);
		Do("wait 0.3", "tap", "tap", "wait 1");
		Place(Rival("Rival2"), 0.5f, 0);
		Do("wait 0.1");
		Assert.Equal(Rival("Rival2").liftPoint, Hero.transform.parent);

		// Each Game.Load starts a fresh scene for the next case.
		Game.Load();
		var carrier = StartWithRival1At(0, 1);
		Do("wait 0.1");
		// Rival2 is placed at height 2.5, beside the hero carried by Rival1. It must not take the
		// hero away.
		Place(Rival("Rival2"), 0.5f, 1, 2.5f);
		Do("wait 0.02");
		Assert.Null(Rival("Rival2").pickingObject);
		Assert.Equal(carrier.liftPoint, Hero.transform.parent);

		Game.Load();
		StartWithRival1At(0, 10);
		Place(Rival("Rival2"), 0.5f, 10);
		Do("wait 0.1");
		// Here Rival2 already carries Rival1, so the hero's double tap grabs nothing.
		Place(Hero, 0, 8);
		Do("tap", "tap");
		Assert.Null(Hero.pickingObject);
	}

	[Fact]
	public void ADrowningAfterTheThrownBodyWokeCreditsNobody() {
		var rival = StartWithRival1At(0, 2);
		Do("tap", "tap", "tap", "wait 2");
		Assert.True(rival.navMeshAgent.enabled);
		Place(rival, 30, 0);
		Do("wait 1.5");
		// The rival woke before drowning, so it is removed but the hero scores nothing.
		Assert.Equal(2, UI.instance.currentMob);
		Assert.Equal(0, Hero.score);
	}

	[Fact]
	public void TheHeroDoesNotGrowWhileCarriedOrFlying() {
		StartWithRival1At(0, 1);
		Do("wait 0.1");
		Hero.OnMortal();
		Do("wait 1.2");
		Assert.Equal(Player.State.Flying, Hero.state);
		Hero.OnMortal();
		// OnMortal adds a point even while the hero is carried or flying, but the scale does not
		// change in those states.
		Assert.Equal(2, Hero.score);
		Assert.Equal(Vector3.one, Hero.transform.localScale);
	}

	[Fact]
	public void ARivalWithNoNavMeshPointInReachGetsNoDestination() {
		var rival = Rival("Rival1");
		// At 50 units up the rival has no nav-mesh point within reach, so its destination stays at
		// the zero vector.
		Place(rival, 0, 0, 50);
		Do("click start", "wait 0.1");
		Assert.Equal(Vector3.zero, (Vector3)Game.Field(rival, "destintaion").GetValue(rival));
	}
}
