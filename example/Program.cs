// The start: it plays the host's part. It builds the scene in code, as a scene file would hold it,
// runs frames, and turns typed commands into taps, stick moves and button presses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using CrowdCity;
using DI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Game {
	private static string scene;

	private static readonly Dictionary<string, Action> clicks = new Dictionary<string, Action> {
		["start"] = () => UI.instance.StartGame(),
		["restart"] = () => UI.instance.Restart(),
		["shop"] = () => Shop.Open(),
		["close"] = () => Shop.Close(),
	};

	private static PurchaseManager Shop => Object.FindObjectsOfType<PurchaseManager>()[0];

	public static void Main() {
		Load();
		for (string line; (line = Console.ReadLine()) != null;) {
			Console.Write(Run(line));
		}
	}

	/// <summary>Builds the first scene, stick released, and runs its first frame.</summary>
	public static void Load() {
		Host.sceneBuilder = Build;
		Host.Clear();
		UltimateJoystick.Set("Player", 0, 0);
		Build("Island");
		Host.Frame();
	}

	/// <summary>One command; what it prints, or a one-line error.</summary>
	public static string Run(string line) {
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (words.FirstOrDefault()) {
				case null:
					return "";
				case "wait":
					for (int i = (int)Math.Round(Number(words[1]) / Host.frameTime); i > 0; i--) Host.Frame();
					return "";
				case "stick":
					UltimateJoystick.Set("Player", Number(words[1]), Number(words[2]));
					return "";
				case "tap":
					Host.Frame(true);
					return "";
				case "click" when clicks.ContainsKey(words[1]):
					clicks[words[1]]();
					Host.Frame();
					return "";
				case "button":
					return Button(words[1], words[2]);
				case "show" when words.Length == 1:
					return Show();
			}
		} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
		}
		return "error: unknown or incomplete command: " + line + "\n";
	}

	private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

	/// <summary>Calls an inspector [Button] method of the named object, as Odin's inspector does.</summary>
	private static string Button(string objectName, string methodName) {
		foreach (var script in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.name == objectName)) {
			var method = script.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method?.GetCustomAttribute<ButtonAttribute>() != null) {
				method.Invoke(script, null);
				return "";
			}
		}
		return $"error: {objectName} has no button {methodName}\n";
	}

	private static string Show() {
		var ui = UI.instance;
		var camera = Camera.main;
		var shop = Shop;
		var text = new StringBuilder();
		text.AppendLine($"scene {scene}: start panel {Shown(ui.startUI)}, game-over panel {Shown(ui.gameOverUI)}, label {ui.gameOverLabel.sprite?.name ?? "none"}");
		text.AppendLine("board: " + string.Join(", ", Rows(ui.scoreHolder)));
		if (ui.gameOverUI.activeSelf) text.AppendLine("game-over board: " + string.Join(", ", Rows(ui.goScoreHolder)));
		foreach (var c in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is ILiftable)) {
			var carrier = c.transform.parent?.parent?.gameObject.name;
			var state = carrier != null ? "carried by " + carrier
				: c is Player p ? p.state.ToString()
				: c.GetComponent<NavMeshAgent>().enabled ? "Walking" : "Down";
			text.AppendLine($"{c.gameObject.name}: {c.transform.position} {state}, score {((IScoreable)c).score}, scale {c.transform.localScale.x:0.0}");
		}
		text.AppendLine($"camera: field of view {camera.fieldOfView:0}, effect {Shown(camera.transform.GetChild(0).gameObject)}");
		var items = Children(shop.purchaseHolder).Select(t => t.GetComponent<PurchaseItem>());
		text.AppendLine($"shop: root {Shown(shop.root)}, scale {shop.transform.localScale.x:0.00}, items: " +
			string.Join(", ", items.Select(i => $"{i.render.sprite.name} \"{i.description.text}\" {i.prize}")));
		return text.ToString();
	}

	private static string Shown(GameObject g) => g.activeSelf ? "shown" : "hidden";
	private static IEnumerable<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild);

	private static IEnumerable<string> Rows(Transform board) =>
		from row in Children(board) where row.gameObject.activeSelf
		let item = row.GetComponent<ScoreItem>()
		select $"{item.rank.text} {item.username.text} {item.score.text}".Trim();

	/// <summary>A field of the scene's objects, private or not, as the inspector reaches it.</summary>
	public static FieldInfo Field(object target, string name) {
		for (var type = target.GetType(); ; type = type.BaseType) {
			var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null) return field;
		}
	}

	private static void Set(object target, string name, object value) => Field(target, name).SetValue(target, value);

	/// <summary>The scene: island, water, camera, hero, three rivals, the UI and the shop. Every name builds the same.</summary>
	private static void Build(string sceneName) {
		scene = sceneName;
		var ground = Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
		ground.tag = "Ground";
		var water = Box("Water", new Vector3(0, -5, 0), new Vector3(200, 6, 200));
		water.tag = "Water";
		water.GetComponent<Collider>().isTrigger = true;

		var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 25, -25);
		camera.transform.rotation = Quaternion.Euler(new Vector3(45, 0, 0));
		Child(camera, "WinEffect").SetActive(false);

		var hero = Character("Player", Vector3.zero, new Color(0.2f, 0.6f, 1), typeof(Player));
		Child(hero, "VFX", typeof(ParticleSystem));
		hero.GetComponent<Player>().moveSpeed = 5;
		var rivals = new[] { ("Rival1", new Vector3(1, 0, 7), new Color(1, 0.2f, 0.2f)), ("Rival2", new Vector3(-8, 0, 6), new Color(0.2f, 0.8f, 0.2f)),
			("Rival3", new Vector3(2, 0, -9), new Color(1, 0.8f, 0)) };
		foreach (var (name, position, color) in rivals) {
			var rival = Character(name, position, color, typeof(Stranger));
			rival.AddComponent<NavMeshAgent>();
			rival.GetComponent<Stranger>().moveSpeed = 2;
		}

		var canvas = new GameObject("Canvas", typeof(RectTransform));
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var ui = new GameObject("UI").AddComponent<UI>();
		ui.scenesList = new List<string> { "Island", "Lagoon" };
		ui.startUI = Child(canvas, "StartPanel", typeof(RectTransform));
		ui.gameOverUI = Child(canvas, "GameOverPanel", typeof(RectTransform));
		ui.gameOverUI.SetActive(false);
		ui.gameOverLabel = Child(ui.gameOverUI, "Label", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		ui.winLabel = new Sprite { name = "win" };
		ui.loseLabel = new Sprite { name = "lose" };
		ui.scoreHolder = (RectTransform)Child(canvas, "Board", typeof(RectTransform)).transform;
		ui.goScoreHolder = (RectTransform)Child(ui.gameOverUI, "GameOverBoard", typeof(RectTransform)).transform;
		ui.scoreItem = Child(prefabs, "ScoreItem", typeof(RectTransform), typeof(Image), typeof(ScoreItem)).GetComponent<ScoreItem>();
		ui.scoreItem.render = ui.scoreItem.GetComponent<Image>();
		ui.scoreItem.username = Label(ui.scoreItem.gameObject, "Username");
		ui.scoreItem.score = Label(ui.scoreItem.gameObject, "Score");
		ui.scoreItem.rank = Label(ui.scoreItem.gameObject, "Rank");
		Set(ui, "usernameList", new List<string> { "Mia", "Leo", "Ava", "Kai", "Zoe", "Max" });
		Set(ui, "scoreItems", new List<ScoreItem>());
		Set(ui, "goScoreItems", new List<ScoreItem>());

		var shop = new GameObject("Shop", typeof(RectTransform)).AddComponent<PurchaseManager>();
		shop.root = Child(shop.gameObject, "ShopPanel", typeof(RectTransform));
		shop.root.SetActive(false);
		shop.purchaseHolder = (RectTransform)Child(shop.root, "Items", typeof(RectTransform)).transform;
		shop.purchaseItem = Child(prefabs, "PurchaseItem", typeof(RectTransform), typeof(Image), typeof(PurchaseItem)).GetComponent<PurchaseItem>();
		shop.purchaseItem.render = shop.purchaseItem.GetComponent<Image>();
		shop.purchaseItem.description = Label(shop.purchaseItem.gameObject, "Description");
		Set(shop, "purchaseDatas", new[] { ("coins", "100 coins", 1), ("gems", "50 gems", 2), ("skin", "Golden skin", 5) }
			.Select(d => new PurchaseManager.PurchaseData { render = new Sprite { name = d.Item1 }, description = d.Item2, prize = d.Item3 }).ToList());
	}

	private static GameObject Child(GameObject parent, string name, params Type[] types) {
		var child = new GameObject(name, types);
		child.transform.parent = parent.transform;
		return child;
	}

	private static Text Label(GameObject parent, string name) => Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

	private static GameObject Box(string name, Vector3 center, Vector3 size) {
		var box = new GameObject(name, typeof(Collider));
		box.transform.position = center;
		box.GetComponent<Collider>().size = size;
		return box;
	}

	/// <summary>A body on layer 10 with its model (Animator, skinned mesh), a lift point above its head and its script.</summary>
	private static GameObject Character(string name, Vector3 position, Color teamColor, Type script) {
		var body = new GameObject(name, typeof(Rigidbody), typeof(Collider)) { layer = 10 };
		body.transform.position = position;
		body.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
		body.GetComponent<Collider>().center = new Vector3(0, 1, 0);
		body.GetComponent<Collider>().size = new Vector3(1, 2, 1);
		Child(body, "Model", typeof(Animator), typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().material = new Material { name = name };
		var liftPoint = Child(body, "LiftPoint");
		liftPoint.transform.localPosition = new Vector3(0, 2.5f, 0);
		var character = body.AddComponent(script);
		Set(character, "_liftPoint", liftPoint.transform);
		Set(character, "_rootBone", body.transform);
		Set(character, "_teamColor", teamColor);
		return body;
	}
}
