// The host's typed commands: show, call, press, tap, type, key, wait. Each stands in for what a
// player does on the device: a button wired in the inspector, a touch on the map, typing, a key
// press. "Name#N" picks the N-th of the objects (or components) that share a name.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
	public static void Run (string line)
	{
		line = line.Trim ();
		if (line.Length == 0 || line.StartsWith ("#"))
			return;
		string[] parts = line.Split (new[] { ' ' }, 2);
		string rest = parts.Length > 1 ? parts [1].Trim () : "";
		try {
			switch (parts [0]) {
			case "show": Show (); break;
			case "call": Call (rest); break;
			case "press": Press (rest); break;
			case "tap": Tap (rest); break;
			case "type": Type (rest); break;
			case "key": Input.PressKey ((KeyCode)Enum.Parse (typeof(KeyCode), rest, true)); break;
			case "wait": EngineLoop.RunFor (float.Parse (rest, CultureInfo.InvariantCulture)); break;
			default: Console.WriteLine ("unknown command: " + parts [0]); break;
			}
		} catch (Exception e) {
			Console.WriteLine ("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
		}
	}

	/// <summary>The methods each upselling controller hands to StoreController.Show: the store calls
	/// them with a purchase's result, which no tap can give.</summary>
	static readonly string[] StoreAnswers = { "SuccessCallback", "FailCallback" };

	/// <summary>Finds the scene's component of the named type, an active one first ("UI_Card#2": the
	/// second); "Slot2/RoomParticipant" takes one on an object named Slot2 or below one (each name
	/// before the type must match).</summary>
	public static Component Find (string typeName)
	{
		string[] path = typeName.Split ('/');
		typeName = Nth (path [path.Length - 1], out int n);
		Type type = typeof(Game).Assembly.GetType (typeName) ?? typeof(Text).Assembly.GetType ("UnityEngine.UI." + typeName);
		if (type == null)
			throw new ArgumentException ("no component type " + typeName);
		var found = EngineLoop.AllObjects ().SelectMany (o => o.GetComponents (type)).Where (c => Under (c.transform, path)).OrderByDescending (c => c.gameObject.activeInHierarchy).Skip (n - 1).FirstOrDefault ();
		if (found == null)
			throw new ArgumentException ("no " + path [path.Length - 1] + " in the scene");
		return found;
	}

	/// <summary>"Name#N" gives Name and N; a plain name gives N = 1.</summary>
	static string Nth (string name, out int n)
	{
		int hash = name.LastIndexOf ('#');
		n = hash < 0 ? 1 : int.Parse (name.Substring (hash + 1));
		return hash < 0 ? name : name.Substring (0, hash);
	}

	/// <summary>The scene's objects of that name ("Name#N": the N-th), active ones first, each of the
	/// path's other names matching it or an object above it; only those carrying the given type.</summary>
	static GameObject Named (string[] path, Type type = null)
	{
		string name = Nth (path [path.Length - 1], out int n);
		GameObject found = EngineLoop.AllObjects ().Where (o => o.name == name && (type == null || o.GetComponent (type) != null) && Under (o.transform, path)).OrderByDescending (o => o.activeInHierarchy).Skip (n - 1).FirstOrDefault ();
		if (found == null)
			throw new ArgumentException ("no " + string.Join ("/", path) + (type == null ? "" : " " + type.Name) + " in the scene");
		return found;
	}

	static bool Under (Transform t, string[] path)
	{
		return path.Take (path.Length - 1).All (name => name.Contains ('#') ? Above (t).Contains (Named (new[] { name }).transform) : Above (t).Any (a => a.name == name));
	}

	static System.Collections.Generic.IEnumerable<Transform> Above (Transform t)
	{
		for (; t != null; t = t.parent)
			yield return t;
	}

	static void Call (string rest)
	{
		string[] words = rest.Split (new[] { ' ' }, 2);
		int dot = words [0].LastIndexOf ('.');
		Component target = Find (words [0].Substring (0, dot));
		string name = words [0].Substring (dot + 1);
		MethodInfo method = target.GetType ().GetMethods (BindingFlags.Public | BindingFlags.Instance)
			.Where (m => m.Name == name && m.GetParameters ().Length == (words.Length > 1 ? 1 : 0)).FirstOrDefault ();
		if (method == null)
			throw new ArgumentException ("no public method " + words [0]);
		if (StoreAnswers.Contains (name))
			throw new ArgumentException (name + " is the store's answer to a purchase, not a tap");
		object[] arg = words.Length > 1 ? new[] { Convert.ChangeType (words [1], method.GetParameters () [0].ParameterType, CultureInfo.InvariantCulture) } : new object[0];
		method.Invoke (target, arg);
	}

	/// <summary>A tap on the named button: its onClick, when it is active and interactable.</summary>
	static void Press (string name)
	{
		Button button = Named (name.Split ('/'), typeof(Button)).GetComponent<Button> ();
		if (!button.IsInteractable ()) {
			Console.WriteLine (name + " is " + (button.gameObject.activeInHierarchy ? "disabled" : "hidden") + ": nothing happens");
			return;
		}
		var wired = (System.Collections.IList)typeof(UnityEngine.Events.UnityEvent).GetField ("listeners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (button.onClick);
		if (wired.Cast<Delegate> ().Any (d => StoreAnswers.Contains (d.Method.Name)))
			throw new ArgumentException (name + " gives the store's answer to a purchase, not a tap");
		button.OnPointerClick (null);
	}

	static void Tap (string nation)
	{
		Nation target = UnityEngine.Object.FindObjectsOfType<Nation> ().FirstOrDefault (n => n.nationId.ToString () == nation || n.name == nation || n.localizationKey == nation);
		if (target == null)
			throw new ArgumentException ("no nation " + nation);
		target.gameObject.SendMessage ("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		target.gameObject.SendMessage ("OnMouseUp", SendMessageOptions.DontRequireReceiver);
	}

	static void Type (string rest)
	{
		string[] words = rest.Split (new[] { ' ' }, 2);
		int dot = words [0].LastIndexOf ('.');
		Component target = Find (words [0].Substring (0, dot));
		string text = words.Length > 1 ? words [1] : "";
		FieldInfo field = target.GetType ().GetField (words [0].Substring (dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (field == null)
			throw new ArgumentException ("no field " + words [0]);
		if (field.FieldType == typeof(string)) {
			field.SetValue (target, text);
			return;
		}
		var input = (InputField)field.GetValue (target);
		input.text = text;
		input.onEndEdit.Invoke (text);
	}

	static void Show ()
	{
		foreach (GameObject go in EngineLoop.AllObjects ().Where (o => o.activeInHierarchy)) {
			foreach (Component c in go.GetComponents<Component> ()) {
				string value = Describe (c);
				if (value != null)
					Console.WriteLine (go.name + ": " + value);
			}
		}
		Game game = Game.Instance;
		if (game != null && game.GetActivePlayer () != null)
			Console.WriteLine ("active player: " + game.GetActivePlayer ().playerName + ", phase " + game.GetActivePlayer ().phase);
	}

	static string Describe (Component c)
	{
		if (c is Text t)
			return string.IsNullOrEmpty (t.text) ? null : "text \"" + t.text + "\"";
		if (c is Button b)
			return "button" + (b.interactable ? "" : " (disabled)");
		if (c is Toggle g)
			return "toggle " + (g.isOn ? "on" : "off") + (g.interactable ? "" : " (disabled)");
		if (c is InputField i)
			return "input \"" + i.text + "\"";
		if (c is Slider s)
			return "slider " + s.value.ToString (CultureInfo.InvariantCulture);
		if (c is Nation n)
			return "nation " + n.nationId + " " + Localization.Instance.Localize (n.localizationKey) + ", owner " + (n.Owner == null ? "none" : n.Owner.playerName + " (colour " + n.Owner.colorId + ")") + ", troops " + n.Troops;
		return null;
	}
}
