/*
 * Builds the scene from Layout, then acts out typed commands on it. Build must run first: it binds
 * each component's object fields to the same-named scene objects, sets the remaining field values,
 * attaches the UI handlers, and only then activates the roots and steps one frame. Run splits a
 * line into words and dispatches on the first word. It prints input mistakes as UsageError text on
 * the output and logs every other exception. Commands address objects through Shown, so they reach
 * only active objects, by name or by the number that show printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The engine's part for the scripts in src/: builds the scene as Unity would load it, wires its
/// buttons, inputs and toggle to their handlers, and runs typed commands (see README.md).
/// </summary>
public static class Scene
{
	/// <summary>An object a line, as Engine.Build reads it: name, components, "-" when inactive. The
	/// fields of the scene's components are bound to the objects named after them.</summary>
	const string Layout = @"
camera Camera
saveMaster SaveMaster
gameStats GameStats
mainMenu MainMenuUI
	saveSlotsText Text
	cloudButton Button
	cloudPanel CloudManager
		registerButton Button Image -
		loginButton Button Image -
		logoutButton Button -
		cloudSaveButton Button Image -
		feedbackButton Button Image -
		backButton Button
		loggedInEdit Text
		statusEdit Text Localize
		allowSpamToggle Toggle -
		newsScrollContent
		registerSection -
			registerEmailEdit Text InputField
			registerPasswordEdit Text InputField
			registerRepeatPasswordEdit Text InputField
			registerSubmitButton Button
		loginSection -
			loginEmailEdit Text InputField
			loginPasswordEdit Text InputField
			loginSubmitButton Button
			loginResetButton Button
		cloudSaveSection -
			lastUploadEdit Text
			uploadButton Button
			downloadButton Button
		feedbackSection -
			surveyScrollList
				surveyScrollContent
			feedbackScrollList -
				feedbackScrollContent
			submitFeedbackButton Button
		messageRegisterSuccessful -
		messageRegisterPasswordMisMatch -
		messageRegisterEmailTaken -
		messageLoginSuccessful -
		messageLoginFailed -
		messageResetPasswordSent -
		messageDownloadSuccesful -
		messageUploadSuccesful -
		messageDownloadFailed -
		messageUploadFailed -
		messageNetworkError -
		messageFeedbackSent -
		messageWriteEmailFirst -
		compressCheckFailed -
		selectASurveyFirst -
		messageUpdateGame -
		hidePanel -
		processingWindow -
hud PauseScript UIVisibilityManager SoundManager AudioSource
	pauseButton Button
	gamePausedText Text -
	gameSpeedButton Button Text GameSpeedButton
fog Renderer Collider OwnFogOfWarManager
revealer1 Revealer
revealer2 Revealer
effect ParticleSystemAutoDestroy
areaEffect ParticleSystemAutoDestroy AreaOfEffect";

	/// <summary>
	/// Marks a mistake in the typed command; Run prints its message to the output instead of
	/// logging it as an exception.
	/// </summary>
	class UsageError : Exception
	{
		public UsageError(string message) : base(message) { }
	}

	public static void Build()
	{
		Engine.Reset();
		// The roots are kept so they can be activated at the end, after every field and listener
		// below is in place.
		List<GameObject> roots = Engine.Build(Layout, true);
		// Each public or [SerializeField] field of a UnityEngine.Object type is bound to the first
		// object that bears the field's name. A GameObject field gets the object itself and any
		// other field gets the object's component of that type: MainMenuUI.saveSlotsText receives
		// the Text of saveSlotsText, and UIVisibilityManager.gamePausedText receives the object
		// gamePausedText. A field with no same-named object keeps its value.
		foreach (Component c in Engine.Objects.SelectMany(o => o.GetComponents<Component>()).ToList()) {
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				GameObject target = Engine.Objects.FirstOrDefault(o => o.name == f.Name);
				if (target != null && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
					f.SetValue(c, f.FieldType == typeof(GameObject) ? target : target.GetComponent(f.FieldType));
			}
		}

		// Set writes each value into the first component of the named object that declares such a
		// field, before the roots are activated.
		Set("mainMenu", "defaultButtonColor", new Color(0.8f, 0.8f, 0.8f, 1));
		Set("mainMenu", "buttonSelectedColor", new Color(1, 0.6f, 0, 1));
		Set("cloudPanel", "cloudVersionCode", 1);
		// There is one clip per SoundClip value in enum order, so GeneralButtonClick, value 0,
		// plays clips[0].
		Set("hud", "clips", new[] { new AudioClip { name = "GeneralButtonClick" } });
		Set("gamePausedText", "text", "PAUSED");
		Set("gameSpeedButton", "text", "Normal");
		Find("camera").transform.position = new Vector3(0, 0, -10);
		// Layer 8 is the bit that the mask 1 << 8, which is 256, selects when set at
		// _fogOfWarLayer below.
		Find("fog").layer = 8; // the FogOfWar layer
		Find("fog").transform.localScale = new Vector3(20, 20, 1);
		Set("fog", "material", new Material());
		Set("fog", "updateTime", 0.5f);
		Set("fog", "_fogOfWarColor", new Color(0, 0, 0, 1));
		Set("fog", "borderColor", new Color(0.3f, 0.3f, 0.3f, 1));
		Set("fog", "borderRadius", 4);
		Set("fog", "_fogOfWarLayer", (LayerMask)(1 << 8));
		Find("revealer1").transform.position = new Vector3(-4, 2, 0);
		Set("revealer1", "radius", 3);
		Find("revealer2").transform.position = new Vector3(5, -4, 0);
		Set("revealer2", "radius", 2);
		Set("effect", "duration", 1f);
		Set("areaEffect", "duration", 1f);
		Set("areaEffect", "effectDuration", 2f);

		CloudManager cloud = Find("cloudPanel").GetComponent<CloudManager>();
		// Each button's onClick gets its CloudManager handler, and pauseButton gets
		// PauseScript.TogglePause; every name must exist in Layout, since Find throws otherwise.
		var clicks = new (string, UnityAction)[] {
			("cloudButton", cloud.SetStartSettings), ("registerButton", cloud.OnClickRegisterSidePanel),
			("loginButton", cloud.OnClickLogInSidePanel), ("logoutButton", cloud.OnClickLogOutSidePanel),
			("cloudSaveButton", cloud.OnClickCloudSaveSidePanel), ("feedbackButton", cloud.OnClickFeedbackSidePanel),
			("registerSubmitButton", cloud.OnClickRegisterSubmit), ("loginSubmitButton", cloud.OnClickLoginSubmit),
			("loginResetButton", cloud.OnClickLoginReset), ("uploadButton", cloud.OnClickCloudSaveUpload),
			("downloadButton", cloud.OnClickCloudSaveDownload), ("submitFeedbackButton", cloud.OnClickSubmitFeedbackButton),
			("pauseButton", Find("hud").GetComponent<PauseScript>().TogglePause) };
		foreach (var (name, action) in clicks)
			Find(name).GetComponent<Button>().onClick.AddListener(action);
		// These handlers take the Text rather than the typed string: the listener ignores the new
		// value and passes the Text that shares its object with the InputField, a pair Layout
		// gives each edit. Both email fields share one handler, as do both password fields.
		var inputs = new (string, Action<Text>)[] {
			("registerEmailEdit", cloud.OnEmailValueChanged), ("loginEmailEdit", cloud.OnEmailValueChanged),
			("registerPasswordEdit", cloud.OnPasswordValueChanged), ("loginPasswordEdit", cloud.OnPasswordValueChanged),
			("registerRepeatPasswordEdit", cloud.OnRepeatPasswordValueChanged) };
		foreach (var (name, handler) in inputs) {
			Text text = Find(name).GetComponent<Text>();
			text.GetComponent<InputField>().onValueChanged.AddListener(value => handler(text));
		}
		// The toggle handler likewise gets the Toggle itself, not the new bool.
		Toggle toggle = Find("allowSpamToggle").GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(on => cloud.OnSetAllowSpamToggled(toggle));

		foreach (GameObject root in roots)
			root.SetActive(true);
		// This is one frame step after activation, the same step that wait repeats.
		Engine.Step();
	}

	/// <summary>Runs one command; false after quit.</summary>
	public static bool Run(string line, TextWriter output)
	{
		// Trim and Split(' ') turn a blank line into one empty word, which case "" ignores.
		string[] words = line.Trim().Split(' ');
		// A missing word raises UsageError, so "click" alone prints the usage hint.
		string Word(int i) => i < words.Length ? words[i] : throw new UsageError("usage: see README.md");
		try {
			switch (words[0]) {
			case "show":
				Show(output);
				break;
			case "click":
				Click(Resolve(Word(1)));
				break;
			case "type":
				// An object without an InputField gives a usage message, not a logged exception.
				InputField input = Resolve(Word(1)).GetComponent<InputField>() ?? throw new UsageError(Word(1) + " takes no typing");
				// The text is every word after the object's, joined again with single spaces:
				// "type loginEmailEdit a b" enters "a b", and runs of inner spaces survive,
				// because Split left empty words for them.
				input.text = string.Join(" ", words.Skip(2));
				break;
			case "place":
				// Only x and y come from the words; z is always 0.
				Resolve(Word(1)).transform.position = new Vector3(Number(Word(2)), Number(Word(3)), 0);
				break;
			case "call":
				// The first dotted part names a component type and the last part names a method,
				// as in "call PauseScript.TogglePause"; any parts between them are not used.
				Call(Word(1).Split('.'), words.Skip(2).ToArray(), output);
				break;
			case "wait":
				// Seconds become whole frames by rounding: with a frameTime of 0.02, "wait 1"
				// steps 50 times, while under half a frame or a negative time steps none.
				for (int i = Mathf.RoundToInt(Number(Word(1)) / Engine.frameTime); i > 0; i--)
					Engine.Step();
				break;
			case "quit":
				Engine.Quit();
				// Returning false ends the input loop that calls Run.
				return false;
			case "":
				break;
			default:
				throw new UsageError("unknown command " + words[0]);
			}
		} catch (UsageError e) {
			output.WriteLine(e.Message);
		} catch (Exception e) {
			// Errors thrown inside Call's reflected Invoke arrive wrapped in
			// TargetInvocationException, so the inner exception is logged instead to show the
			// game's own error. Either way Run returns true and the loop goes on.
			Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
		}
		return true;
	}

	/// <summary>
	/// Unlike Resolve, this also finds inactive objects, and First throws when the name is absent;
	/// only Build and Set use it, with names from Layout.
	/// </summary>
	static GameObject Find(string name) { return Engine.Objects.First(o => o.name == name); }

	/// <summary>
	/// Stops at the first component that declares the field; when none does, nothing is written and
	/// nothing is reported.
	/// </summary>
	static void Set(string objectName, string field, object value)
	{
		foreach (Component c in Find(objectName).GetComponents<Component>()) {
			FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) {
				f.SetValue(c, value);
				return;
			}
		}
	}

	static float Number(string word)
	{
		// InvariantCulture keeps "0.5" a number whatever the machine's locale.
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : throw new UsageError("not a number: " + word);
	}

	/// <summary>The active objects in the order show numbers them.</summary>
	static List<GameObject> Shown()
	{
		var shown = new List<GameObject>();
		// Walks depth-first, a parent before its children; an object whose activeSelf is false is
		// left out with its whole subtree, whatever its children's own flags.
		void Add(Transform t)
		{
			if (t.gameObject.activeSelf) {
				shown.Add(t.gameObject);
				for (int i = 0; i < t.childCount; i++)
					Add(t.GetChild(i));
			}
		}
		// Roots are visited in Engine.Objects order, which fixes the numbering.
		foreach (GameObject root in Engine.Objects.Where(o => o.transform.parent == null).ToList())
			Add(root.transform);
		return shown;
	}

	static GameObject Resolve(string word)
	{
		List<GameObject> shown = Shown();
		// A number counts from 1 in Shown order; one out of range falls through to a name match,
		// which must hit exactly one active object.
		if (int.TryParse(word, out int n) && n >= 1 && n <= shown.Count)
			return shown[n - 1];
		List<GameObject> named = shown.Where(o => o.name == word).ToList();
		if (named.Count != 1)
			throw new UsageError((named.Count == 0 ? "no active object " : "more than one object ") + word);
		return named[0];
	}

	static void Click(GameObject target)
	{
		Selectable selectable = target.GetComponent<Selectable>();
		// An object without a Selectable, or with interactable off, gives a usage message instead
		// of a click.
		if (selectable == null || !selectable.interactable)
			throw new UsageError(target.name + " takes no click now");
		// A toggle flips isOn and a button raises onClick; any other Selectable passes the check
		// but nothing happens.
		if (selectable is Toggle toggle)
			toggle.isOn = !toggle.isOn;
		else if (selectable is Button button)
			button.onClick.Invoke();
	}

	/// <summary>A public method of the scene's first component of the type, as other game code would call it.</summary>
	static void Call(string[] name, string[] args, TextWriter output)
	{
		// Searches every object, active or not, and takes the first component whose type's simple
		// name matches. The method is picked by name and argument count alone, so among overloads
		// with equal counts the first that GetMethods returns wins.
		Component component = Engine.Objects.SelectMany(o => o.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == name[0]);
		MethodInfo method = component?.GetType().GetMethods().FirstOrDefault(m => m.Name == name.Last() && m.GetParameters().Length == args.Length);
		if (method == null)
			throw new UsageError("no method " + string.Join(".", name) + " taking " + args.Length + " arguments");
		// Each word is converted to its parameter's type by Argument, in order.
		object[] values = method.GetParameters().Select((p, i) => Argument(args[i], p.ParameterType)).ToArray();
		object result = method.Invoke(component, values);
		// A non-void result is printed, and a null one prints an empty line.
		if (method.ReturnType != typeof(void))
			output.WriteLine(result);
	}

	static object Argument(string word, Type type)
	{
		// Enum names match case-sensitively, e.g. GeneralButtonClick for SoundManager.PlaySound.
		if (type.IsEnum)
			return Enum.TryParse(type, word, out object value) ? value : throw new UsageError("no " + type.Name + " " + word);
		if (type == typeof(GameObject))
			return Resolve(word);
		// The component is looked up on the resolved object, and one that lacks the type passes
		// null.
		if (typeof(Component).IsAssignableFrom(type))
			return Resolve(word).GetComponent(type);
		if (type == typeof(bool))
			return bool.TryParse(word, out bool on) ? on : throw new UsageError("not true or false: " + word);
		// Any other type is parsed as a float and converted, so an int parameter given "2.5"
		// receives 2 and one given "3.5" receives 4, because Convert rounds halves to even.
		return type == typeof(string) ? word : Convert.ChangeType(Number(word), type, CultureInfo.InvariantCulture);
	}

	static void Show(TextWriter output)
	{
		output.WriteLine("time scale " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
		List<GameObject> shown = Shown();
		for (int i = 0; i < shown.Count; i++) {
			int depth = 0;
			// Each ancestor adds two spaces of indent.
			for (Transform t = shown[i].transform.parent; t != null; t = t.parent)
				depth++;
			output.WriteLine(new string(' ', 2 * depth) + (i + 1) + " " + shown[i].name + Describe(shown[i]));
		}
		// A picture follows the list for each shown object that has a fog manager.
		foreach (OwnFogOfWarManager fog in shown.Select(o => o.GetComponent<OwnFogOfWarManager>()).Where(f => f != null))
			Picture(fog, output);
	}

	static string Describe(GameObject go)
	{
		string text = "";
		if (go.GetComponent<Text>() != null && go.GetComponent<Text>().text != "")
			text += " \"" + go.GetComponent<Text>().text.Trim().Replace("\n", " | ") + "\"";
		if (go.GetComponent<InputField>() != null)
			text += " [input \"" + go.GetComponent<InputField>().text + "\"]";
		if (go.GetComponent<Toggle>() != null)
			text += go.GetComponent<Toggle>().isOn ? " [x]" : " [ ]";
		if (go.GetComponent<Selectable>() != null && !go.GetComponent<Selectable>().interactable)
			text += " (disabled)";
		if (go.GetComponent<Image>() != null) {
			Color c = go.GetComponent<Image>().color;
			text += string.Format(CultureInfo.InvariantCulture, " colour {0},{1},{2}", c.r, c.g, c.b);
		}
		return text;
	}

	/// <summary>The fog texture in cells of 8 by 16 pixels: "." where any pixel is clear, else "+" where
	/// any is border, else "#".</summary>
	static void Picture(OwnFogOfWarManager fog, TextWriter output)
	{
		Texture2D texture = (Texture2D)fog.GetComponent<Renderer>().material.mainTexture;
		Color[] pixels = texture.GetPixels();
		// The picture has 64 columns of w pixels each, and its rows are twice as tall, so a
		// 512-pixel-wide texture gives 8 by 16 cells. There are height / h rows, and pixels left
		// over at the right or top are not drawn.
		int w = texture.width / 64, h = 2 * w;
		output.WriteLine("fog " + texture.width + "x" + texture.height + " (# fog, + border, . clear):");
		// Row 0 is the texture's bottom in Unity's GetPixels order, so printing the highest row
		// first keeps the picture upright.
		for (int row = texture.height / h - 1; row >= 0; row--) {
			StringBuilder line = new StringBuilder();
			for (int col = 0; col < 64; col++) {
				var cell = (from y in Enumerable.Range(row * h, h) from x in Enumerable.Range(col * w, w) select pixels[y * texture.width + x]).ToList();
				// Colours are compared exactly, so a pixel that differs from both colours by any
				// amount counts as clear.
				line.Append(cell.Any(p => p != fog._fogOfWarColor && p != fog.borderColor) ? '.' : cell.Contains(fog.borderColor) ? '+' : '#');
			}
			output.WriteLine(line);
		}
	}
}
