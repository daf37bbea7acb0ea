/*
 * Drives the game's scene through text commands given to Scene.Run, then checks which objects are
 * shown, their texts, the files in a server folder and the saved data. Each test gets new
 * temporary folders for game data and server, through GAME_DATA_DIR and CLOUD_SERVER_DIR. Console
 * output is caught in a writer that the tests search. Calling Start again mid-test acts as a
 * restart that keeps only the files. Tests run one at a time because these variables, the console
 * and the game's static state belong to the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MultiDordator;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/JOBS.md, then the rules and error paths they rest on. Each runs the
/// start's scene on its own data and server folders; Start() is a new run of the program.
/// </summary>
public class JobTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets two fresh, empty folders.
	/// Dispose deletes them with their contents.
	/// </summary>
	readonly string data = Directory.CreateTempSubdirectory().FullName, server = Directory.CreateTempSubdirectory().FullName;
	readonly StringWriter log = new StringWriter();

	public JobTests()
	{
		// Application.persistentDataPath reads GAME_DATA_DIR on every access, so this takes effect
		// for each later Start. CLOUD_SERVER_DIR names the folder that ServerFile reads.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
		Environment.SetEnvironmentVariable("CLOUD_SERVER_DIR", server);
		// Application.Log, OpenURL and PlayOneShot write to the console, so their lines end up in
		// log, which the news and pause tests search.
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Directory.Delete(data, true);
		Directory.Delete(server, true);
	}

	/// <summary>A new process: the game's static state is cleared and the scene built again.</summary>
	static void Start()
	{
		// Every static field that is neither const nor readonly, public or not, goes back to its
		// default: zero for value types, null for the rest. Readonly statics keep their values.
		foreach (Type type in typeof(CloudManager).Assembly.GetTypes())
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
				f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		Scene.Build();
	}

	/// <summary>
	/// All lines share one writer, so the result holds the output of every command in order.
	/// Callers trim it, or split it into lines for show.
	/// </summary>
	static string Run(params string[] lines)
	{
		StringWriter output = new StringWriter();
		foreach (string line in lines)
			Scene.Run(line, output);
		return output.ToString();
	}

	/// <summary>
	/// Single throws unless exactly one object in Engine.Objects has the name, inactive objects
	/// included, so only unique names can be looked up this way.
	/// </summary>
	static GameObject Find(string name) { return Engine.Objects.Single(o => o.name == name); }
	/// <summary>
	/// Unlike Find, this allows a missing or repeated name: it is true when any object of that name
	/// is active in the hierarchy.
	/// </summary>
	static bool Shown(string name) { return Engine.Objects.Any(o => o.name == name && o.activeInHierarchy); }
	static string Text(string name) { return Find(name).GetComponent<Text>().text; }
	string ServerFile(string path) { return File.ReadAllText(Path.Combine(server, path)); }
	string Creds { get { return Path.Combine(data, "creds.bin"); } }

	static void Register(string password = "pw", string repeat = "pw")
	{
		Run("click cloudButton", "wait 1", "type registerEmailEdit A@b.c", "type registerPasswordEdit " + password,
			"type registerRepeatPasswordEdit " + repeat, "click registerSubmitButton", "wait 1");
	}

	static void LogIn(string password)
	{
		Run("click cloudButton", "wait 1", "click loginButton", "type loginEmailEdit a@b.c", "type loginPasswordEdit " + password, "click loginSubmitButton", "wait 1");
	}

	Color Pixel(int x, int y)
	{
		// Pixels run row by row, 512 to a row, so (152, 308) is index 308 × 512 + 152 = 157848.
		// Each call copies the whole texture.
		return ((Texture2D)Find("fog").GetComponent<Renderer>().material.mainTexture).GetPixels()[y * 512 + x];
	}

	[Fact]
	public void OpeningThePanelShowsRegisterAndSideButtonsSwitchSections()
	{
		Start();
		Run("click cloudButton", "wait 1");
		Assert.True(Shown("registerSection") && Shown("registerButton") && Shown("loginButton"));
		Assert.False(Shown("processingWindow") || Shown("logoutButton"));
		Run("click loginButton");
		Assert.True(Shown("loginSection") && !Shown("registerSection"));
		Assert.Equal(MainMenuUI.instance.buttonSelectedColor, Find("loginButton").GetComponent<Image>().color);
		Assert.Equal(MainMenuUI.instance.defaultButtonColor, Find("registerButton").GetComponent<Image>().color);
	}

	[Fact]
	public void RegisteringCreatesTheAccountLogsInAndSetsTheReward()
	{
		Start();
		Register();
		Assert.Contains("passwordHash", ServerFile("accounts/a@b.c/account.json"));
		Assert.Equal("a@b.c", Text("loggedInEdit"));
		Assert.True(Shown("messageLoginSuccessful"));
		Assert.Contains("<unlockCloudSaveReward>true", File.ReadAllText(Path.Combine(data, "saves/gamestats.xml")));
	}

	[Fact]
	public void RegisterRefusesMismatchTakenEmailAndNoServer()
	{
		Start();
		Register("pw", "other");
		Assert.True(Shown("messageRegisterPasswordMisMatch"));
		Assert.False(Directory.Exists(Path.Combine(server, "accounts")));
		Register();
		// After the restart the saved creds would log in by themselves. Deleting them lets the
		// next registration try the same address and get the taken message.
		Start();
		File.Delete(Creds);
		Register();
		Assert.True(Shown("messageRegisterEmailTaken"));
		// A server folder that does not exist must give the network error. The next test's
		// constructor sets this variable again.
		Environment.SetEnvironmentVariable("CLOUD_SERVER_DIR", Path.Combine(server, "missing"));
		Start();
		Register();
		Assert.True(Shown("messageNetworkError"));
	}

	[Fact]
	public void LoggingInSavesEncryptedCredsAndListsSlots()
	{
		Start();
		Register();
		// Uploading first gives the account a last upload time, which lastUploadEdit must show
		// after the later login.
		Run("click uploadButton", "wait 1", "click logoutButton");
		Start();
		LogIn("pw");
		// Read back with the device's identifier as the key, the creds start with the address and
		// a comma, while the raw file must not contain the address.
		Assert.StartsWith("a@b.c,", Utils.getStringFromFile(Creds, SystemInfo.deviceUniqueIdentifier));
		Assert.DoesNotContain("a@b.c", File.ReadAllText(Creds));
		Assert.True(Shown("cloudSaveSection") && Shown("allowSpamToggle") && Shown("messageLoginSuccessful"));
		Assert.False(Find("allowSpamToggle").GetComponent<Toggle>().isOn);
		Assert.NotEqual("", Text("lastUploadEdit"));
	}

	[Fact]
	public void SavedTokenLogsInWithoutTyping()
	{
		Start();
		Register();
		Start();
		Run("click cloudButton", "wait 1");
		Assert.Equal("a@b.c", Text("loggedInEdit"));
		Assert.True(Shown("messageLoginSuccessful"));
	}

	[Fact]
	public void LoginFailsOnWrongPasswordAndStaleToken()
	{
		Start();
		Register();
		// Creds from the first login are kept. After a logout and a new login they are written
		// back, and that older token must be refused.
		byte[] oldCreds = File.ReadAllBytes(Creds);
		Run("click logoutButton");
		Start();
		LogIn("wrong");
		Assert.True(Shown("messageLoginFailed") && !Shown("cloudSaveSection"));
		LogIn("pw");
		File.WriteAllBytes(Creds, oldCreds);
		Start();
		Run("click cloudButton", "wait 1");
		Assert.True(Shown("loginSection") && Shown("messageLoginFailed"));
		Assert.Equal("", Text("loggedInEdit"));
	}

	[Fact]
	public void LoggingOutDeletesCreds()
	{
		Start();
		Register();
		Run("click logoutButton");
		Assert.False(File.Exists(Creds));
		Assert.True(Shown("registerButton") && Shown("loginButton") && !Shown("logoutButton"));
	}

	[Fact]
	public void ResetIsRecordedAndNeedsAnEmail()
	{
		Start();
		Run("click cloudButton", "wait 1", "click loginButton", "click loginResetButton", "wait 1");
		Assert.True(Shown("messageWriteEmailFirst"));
		Assert.False(File.Exists(Path.Combine(server, "resets.txt")));
		Register();
		// No address is typed here, so this passes only if the login form still holds the address
		// of the account just logged out.
		Run("click logoutButton", "click loginButton", "click loginResetButton", "wait 1");
		Assert.Contains("a@b.c", ServerFile("resets.txt"));
		Assert.True(Shown("messageResetPasswordSent"));
	}

	[Fact]
	public void UploadThenDownloadBringsTheSavedStatsBack()
	{
		Start();
		Register();
		Run("click uploadButton", "wait 1");
		Assert.True(Shown("messageUploadSuccesful"));
		Assert.Contains("\"versionCode\": 1", ServerFile("accounts/a@b.c/account.json"));
		// Progress changed and saved after the upload must be replaced by the uploaded copy, where
		// currentXP is 0.
		GameStats.instance.currentXP = 42;
		GameStats.instance.SaveDataToDisk();
		Run("click downloadButton", "wait 1");
		Assert.True(Shown("messageDownloadSuccesful"));
		Assert.Equal(0, GameStats.instance.currentXP);
		Assert.Contains("gamestats.xml", Text("saveSlotsText"));
	}

	[Fact]
	public void DownloadOfAMissingSlotFails()
	{
		Start();
		Register();
		Run("click downloadButton", "wait 1");
		Assert.True(Shown("messageDownloadFailed"));
	}

	[Fact]
	public void NewerSlotOnTheServerAsksForAnUpdateAndBlocksDownload()
	{
		Start();
		Register();
		Run("click uploadButton", "wait 1");
		string account = Path.Combine(server, "accounts/a@b.c/account.json");
		// Raising the stored versionCode from 1 to 2 makes the slot newer than the game. After the
		// restart the saved creds log in, and the download must ask for an update.
		File.WriteAllText(account, File.ReadAllText(account).Replace("\"versionCode\": 1", "\"versionCode\": 2"));
		Start();
		Run("click cloudButton", "wait 1", "call CloudManager.OnClickCloudSaveDownload", "wait 1");
		Assert.True(Shown("messageUpdateGame"));
		Assert.False(Shown("cloudSaveSection") || Shown("logoutButton") || Shown("messageDownloadSuccesful"));
	}

	[Fact]
	public void AllowSpamToggleIsStoredOnTheAccount()
	{
		Start();
		Register();
		Run("click allowSpamToggle", "wait 1");
		Assert.Contains("\"allowSpam\": true", ServerFile("accounts/a@b.c/account.json"));
		Run("click allowSpamToggle", "wait 1");
		Assert.Contains("\"allowSpam\": false", ServerFile("accounts/a@b.c/account.json"));
	}

	[Fact]
	public void NewsShowsThreeItemsAndOpensLinks()
	{
		// Four items are served and only three must be shown. Only the first has a link, and N2's
		// missing link must leave its LinkButton inactive.
		File.WriteAllText(Path.Combine(server, "news.json"), "[{\"name\":\"N1\",\"text\":\"T1\",\"linkName\":\"Go\",\"link\":\"https://a.test\"},{\"name\":\"N2\",\"text\":\"T2\"},{\"name\":\"N3\"},{\"name\":\"N4\"}]");
		Start();
		Run("wait 1");
		Transform[] items = Engine.Objects.Where(o => o.name == "NewsItem(Clone)").Select(o => o.transform).ToArray();
		Assert.Equal(new[] { "N1", "N2", "N3" }, items.Select(i => i.Find("Name").GetComponent<Text>().text));
		Assert.Equal("T2", items[1].Find("Text").GetComponent<Text>().text);
		Assert.False(items[1].Find("LinkButton").gameObject.activeSelf);
		Run("click LinkButton");
		Assert.Contains("OpenURL https://a.test", log.ToString());
	}

	[Fact]
	public void SurveyAnswersAreSentOnceAndChoicesStack()
	{
		Directory.CreateDirectory(Path.Combine(server, "surveys"));
		File.WriteAllText(Path.Combine(server, "surveys/7.json"), "{\"type\":\"Poll\",\"questions\":[{\"question\":\"Q1\",\"type\":\"MultipleChoice\",\"choices\":[{\"text\":\"A\"},{\"text\":\"B\"},{\"text\":\"C\"}]},{\"question\":\"Q2\",\"type\":\"FreeText\"}]}");
		Start();
		Register();
		Run("click feedbackButton", "click submitFeedbackButton");
		Assert.True(Shown("selectASurveyFirst"));
		Assert.Equal("Poll", Find("SurveyItem(Clone)").transform.Find("Text").GetComponent<Text>().text);
		Run("click SurveyItem(Clone)");
		Transform[] choices = Engine.Objects.Where(o => o.name == "ChoiceObject(Clone)").Select(o => o.transform).ToArray();
		// The third choice must sit at y = -100, and the LayoutElement two levels above the
		// choices must grow to 230.
		Assert.Equal(-100, ((RectTransform)choices[2]).anchoredPosition.y);
		Assert.Equal(230, choices[0].parent.parent.GetComponent<LayoutElement>().minHeight);
		// All choice clones share one name, so the lines of show's listing are searched and the
		// first word of each is used to click one choice.
		string[] numbers = Run("show").Split('\n').Where(l => l.EndsWith(" ChoiceObject(Clone)")).Select(l => l.Trim().Split(' ')[0]).ToArray();
		Run("click " + numbers[2], "click " + numbers[1]);
		// After clicking C and then B, only B's icon is shown: the later pick replaces the earlier
		// one.
		Assert.Equal(new[] { false, true, false }, choices.Select(c => c.Find("Icon").gameObject.activeSelf));
		Run("type TextObject(Clone) because", "click submitFeedbackButton", "wait 3");
		Assert.Contains("\"answer\": \"B\"", ServerFile("answers/7/a@b.c.json"));
		Assert.Contains("\"answer\": \"because\"", ServerFile("answers/7/a@b.c.json"));
		Assert.True(Shown("messageFeedbackSent") && !Shown("SurveyItem(Clone)"));
		Start();
		Run("click cloudButton", "wait 1");
		Assert.DoesNotContain(Engine.Objects, o => o.name == "SurveyItem(Clone)");
	}

	[Fact]
	public void MetricsGoOutOncePerProcessAndCrashesAreReported()
	{
		Start();
		// A second build without clearing the static state counts as the same process, so
		// metrics.txt still holds one line. LinuxPlayer_1.0 comes from Application.platform and
		// Application.version.
		Scene.Build();
		string[] metrics = ServerFile("metrics.txt").Trim().Split('\n');
		Assert.Single(metrics);
		Assert.Contains(SystemInfo.deviceUniqueIdentifier + "\tsectorwar\tLinuxPlayer_1.0", metrics[0]);
		// The submit handler is called without the panel being opened, and the
		// NullReferenceException it throws must be reported in crashes.txt.
		Run("call CloudManager.OnClickLoginSubmit");
		Assert.Contains("NullReferenceException", ServerFile("crashes.txt"));
	}

	[Fact]
	public void ProgressPersistsAndQuitAddsPlayTime()
	{
		Start();
		GameStats.instance.currentXP = 42;
		// The game starts paused, so Time.time stands still. A play time between 1 and 1.2 after
		// one second of frames means quit adds time that runs on while paused.
		Run("call GameStats.SaveDataToDisk", "wait 1", "quit");
		Start();
		Assert.Equal(42, GameStats.instance.currentXP);
		Assert.InRange(GameStats.instance.totalPlayTime, 1, 1.2);
	}

	[Fact]
	public void PermanentUnlocksAreReportedAndKeptByASave()
	{
		Start();
		Assert.Equal("True", Run("call GameStats.UnlockPermanentItem UnitSiege", "call GameStats.CheckPermanentItemUnlocked UnitSiege").Trim());
		Assert.Equal("False", Run("call GameStats.CheckPermanentItemUnlocked UnitCourage").Trim());
		Run("call GameStats.SaveDataToDisk");
		Start();
		Assert.True(GameStats.instance.CheckPermanentItemUnlocked(GameStats.UnlockableItem.UnitSiege));
	}

	[Fact]
	public void FogClearsAroundRevealersWithABorder()
	{
		Start();
		Assert.Contains("fog 512x512", Run("show"));
		// revealer1 at (-4, 2), radius 3: 26 pixels a unit around the centre pixel 256.
		Assert.Equal(new Color(0, 0, 0, 0), Pixel(152, 308));
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1), Pixel(152 + 80, 308));
		Assert.Equal(new Color(0, 0, 0, 1), Pixel(152 + 90, 308));
		// The fog is not redrawn while paused, so the game is unpaused. The old spot must turn
		// black again, so cleared areas are not kept.
		Run("place revealer1 0 0", "click pauseButton", "wait 1");
		Assert.Equal(new Color(0, 0, 0, 0), Pixel(256, 256));
		Assert.Equal(new Color(0, 0, 0, 1), Pixel(152, 308));
		// At pixel (9, 308) the circle runs past the left edge, which must not clear the row below's right end.
		Run("place revealer1 -9.5 2", "wait 1");
		Assert.Equal(new Color(0, 0, 0, 0), Pixel(0, 308));
		Assert.Equal(new Color(0, 0, 0, 1), Pixel(502, 307));
	}

	[Fact]
	public void FogForgetsDestroyedRevealersAndStandsStillWhilePaused()
	{
		Start();
		Run("place revealer1 0 0", "wait 1");
		Assert.Equal(new Color(0, 0, 0, 1), Pixel(256, 256));
		// At 26 pixels a unit, pixel (386, 152) is world (5, -4). Once revealer2 is destroyed and
		// the game runs, that pixel must be fog.
		UnityEngine.Object.Destroy(Find("revealer2"));
		Run("click pauseButton", "wait 1");
		Assert.Equal(new Color(0, 0, 0, 1), Pixel(256 + 130, 256 - 104));
	}

	[Fact]
	public void EffectsDestroyThemselvesAfterTheirDuration()
	{
		Start();
		// Two paused seconds must not end the effect, so its duration counts game time. After 1.1
		// unpaused seconds effect is gone but areaEffect stays, and two more seconds end it.
		Run("wait 2");
		Assert.True(Shown("effect"));
		Run("click pauseButton", "wait 1.1");
		Assert.True(!Shown("effect") && Shown("areaEffect"));
		Run("wait 2");
		Assert.False(Shown("areaEffect"));
	}

	[Fact]
	public void PauseAndGameSpeed()
	{
		Start();
		Assert.True(Time.timeScale == 0 && Shown("gamePausedText"));
		Run("click pauseButton");
		Assert.True(Time.timeScale == 1 && !Shown("gamePausedText"));
		Assert.Contains("AudioSource plays GeneralButtonClick", log.ToString());
		// Speed clicks go 1, 2, 4 and back to 1. The click before slow motion sets 4, and
		// UnPauseAndReturnToPrevious must restore 4 after slow motion and a forced pause.
		Run("click gameSpeedButton");
		Assert.Equal(2, Time.timeScale);
		Assert.Equal("twoX", Text("gameSpeedButton"));
		Run("click gameSpeedButton", "call PauseScript.SlowMotion true");
		Assert.Equal(0.2f, Time.timeScale);
		Run("call PauseScript.SlowMotion false", "call PauseScript.GuaranteedPause", "call PauseScript.UnPauseAndReturnToPrevious");
		Assert.Equal(4, Time.timeScale);
		Run("click gameSpeedButton");
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void PauseToggleBranches()
	{
		Start();
		// After a pause from the button at 2x, UnPauseAndReturnToPrevious must leave the game
		// paused, and the next click resumes at 1, not 2.
		Run("click gameSpeedButton", "click pauseButton");
		Assert.True(Time.timeScale == 0 && PauseScript.instance.gameSpeed == PauseScript.GameSpeed.Paused);
		Run("call PauseScript.UnPauseAndReturnToPrevious");
		Assert.Equal(0, Time.timeScale);
		Run("click pauseButton");
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void SavesArchiveSurvivesARoundTripAndDamageIsCaught()
	{
		Start();
		// saves.gz sits inside the saves folder itself. Text that is not an archive must make
		// DeCompressSavesDirectory return false rather than throw.
		string saves = SaveMaster.savesDirectoryPath;
		File.WriteAllText(Path.Combine(saves, "slot1.sav"), "level 3");
		SaveMaster.instance.CompressSavesDirectory();
		File.Delete(Path.Combine(saves, "slot1.sav"));
		Assert.True(SaveMaster.instance.DeCompressSavesDirectory());
		Assert.Equal("level 3", File.ReadAllText(Path.Combine(saves, "slot1.sav")));
		File.WriteAllText(Path.Combine(saves, "saves.gz"), "damaged");
		Assert.False(SaveMaster.instance.DeCompressSavesDirectory());
	}
}
