/*
 * Runs the cloud account panel: registration, login (including automatic login from a saved
 * token), uploading and downloading the save archive, survey and poll feedback, and a news list.
 * Panel actions call into CloudAccount or SurveyService components and set the shared waiting
 * flag, which SetWaitingUISettings mirrors as a blocking overlay and disabled buttons; the
 * matching callback clears it again. A successful login leads to listing cloud slots, which can
 * flag a required game update, and then to fetching open surveys, each checked for participation
 * before it is fetched and listed. News is requested in Awake and polled every frame until it has
 * arrived once. SetStartSettings has to run before any cloud action, because it creates the cloud
 * and survey components.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MultiDordator;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

/// <summary>
/// Implements both callback interfaces, so the account and survey services report their results
/// back into this component.
/// </summary>
public class CloudManager : MonoBehaviour, CloudAccount.CloudCallback, SurveyService.SurveyCallback
{
	// Singleton instance
	public static CloudManager instance;

	//Cloud Settings
	public int cloudVersionCode;

	/// <summary>
	/// These two values are passed to the news, cloud account and survey services through setApp.
	/// </summary>
	private string publicKey = "YOUR_APP_ID";
	private string secretKey = "YOUR_SECRET_KEY";
    /// <summary>
    /// Set in Start to the device identifier and used as the key for reading and writing creds.bin.
    /// </summary>
    private string encryptionKey;

	//UI
	//Main panel objects
	public GameObject hidePanel;
	public GameObject processingWindow;
	public GameObject surveyScrollList;
	public GameObject surveyScrollContent;
	public GameObject feedbackScrollList;
	public GameObject feedbackScrollContent;
	public GameObject newsScrollContent;

	//Main Panel Button
	public GameObject registerSection;
	public GameObject loginSection;
	public GameObject cloudSaveSection;
	public GameObject feedbackSection;

	//Side Panel 
	//Buttons
	public Button registerButton;
	public Button loginButton;
	public Button logoutButton;
	public Button cloudSaveButton;
	public Button feedbackButton;
	public Button registerSubmitButton;
	public Button loginResetButton;
	public Button loginSubmitButton;
	public Button submitFeedbackButton;
	public Button backButton;
	public Toggle allowSpamToggle;

	//Texts
	public Text registerEmailEdit;
	public Text registerPasswordEdit;
	public Text registerRepeatPasswordEdit;
	public Text loginPasswordEdit;
	public Text loggedInEdit;
	public Text lastUploadEdit;
	public Text statusEdit;

	//Messages 
	public GameObject messageRegisterSuccessful;
	public GameObject messageRegisterPasswordMisMatch;
	public GameObject messageRegisterEmailTaken;
	public GameObject messageLoginSuccessful;
	public GameObject messageLoginFailed;
	public GameObject messageResetPasswordSent;
	public GameObject messageDownloadSuccesful;
	public GameObject messageUploadSuccesful;
	public GameObject messageDownloadFailed;
	public GameObject messageUploadFailed;
	public GameObject messageNetworkError;
	public GameObject messageFeedbackSent;
	public GameObject messageWriteEmailFirst;
	public GameObject compressCheckFailed;
	public GameObject selectASurveyFirst;
	public GameObject messageUpdateGame;

	/// <summary>
	/// Lowercased by OnEmailValueChanged, or read from creds.bin on auto login; it is also used as
	/// the survey participant id.
	/// </summary>
	private string emailString;
	private string passwordString;
	private string repeatPasswordString;

	/// <summary>
	/// True while a request is pending; every action checks it first, so only one request is in
	/// flight at a time.
	/// </summary>
	private bool waiting;
	/// <summary>
	/// Set by ApplicationVersionCheck and never reset in this class, so it blocks downloads for the
	/// rest of the panel's life.
	/// </summary>
	private bool needsUpdate;

	//Survey
	public GameObject currentSelectedSurveyUIItem;
	/// <summary>
	/// Set by BuildSurvey and cleared after SendingFeedback; while it is null, submitting only
	/// shows the select-a-survey message.
	/// </summary>
	SurveyService.Survey currentSelectedSurvey;

	/// <summary>
	/// Chooses which prefab AddChoiceObjectForQuestionObject instantiates for an answer row.
	/// </summary>
	public enum QuestionUIObject {
		Choice,
		Text
	}

	//Cloud
	CloudAccount cloud;
	SurveyService surveys;

	//News
	AppNewsService news;


	/// <summary>
	/// Static, so the metrics report goes out once per application run even if this panel is
	/// created again.
	/// </summary>
	private static bool metricsSent = false;


	/// <summary>
	/// Starts the news request early; RefreshNews picks up the result once the service reports it
	/// is refreshed.
	/// </summary>
	private void Awake() {
		instance = this;

		news = gameObject.AddComponent<AppNewsService>();
		news.setApp(publicKey, secretKey);
		news.getNews(0, 3);

		Bugmetrics.enableCrashReporting("sectorwar", Application.version);
	}

	// Use this for initialization
	void Start ()
	{
        // The device identifier is read here, so creds.bin cannot be read before Start has run.
        encryptionKey = SystemInfo.deviceUniqueIdentifier;

		if (!metricsSent) {
			Bugmetrics metrics = gameObject.AddComponent<Bugmetrics>();
			string appName = "sectorwar";
			string appVersion = Application.platform + "_" + Application.version;
			string xmlData = "<data/>";
			metrics.send (SystemInfo.deviceUniqueIdentifier, appName, appVersion, xmlData);

			metricsSent = true;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Polls every frame because the news service is checked through a flag, not a callback.
		RefreshNews();
	}

	public void SetStartSettings() {
		StartCoroutine(DelaySetStartSettings());
	}

	/// <summary>
	/// Shows the overlay and turns waiting on before the services exist, so no button can be used
	/// until AutoLogin settles the state.
	/// </summary>
	IEnumerator DelaySetStartSettings() {
		waiting = true;
		SetWaitingUISettings();
		
		// The delay is unscaled time, so it still passes when the game's time scale is zero.
		yield return new WaitForSecondsRealtime(0.2f);

		// Checking for an existing component keeps repeated calls from adding a second one; the
		// field keeps the earlier reference.
		if (gameObject.GetComponent<CloudAccount>() == null) {
			cloud = gameObject.AddComponent<CloudAccount>();
			cloud.setApp(publicKey, secretKey, this);
		}

		if (gameObject.GetComponent<SurveyService>() == null) {
			surveys = gameObject.AddComponent<SurveyService>();
			surveys.setApp(publicKey, secretKey);
			surveys.setSurveyServiceCallback(this);
		}
		
		DeActivateAllButtons();

		// AutoLogin either starts a token login, leaving waiting set until onLoginReceived, or
		// clears waiting itself.
		AutoLogin();

		allowSpamToggle.gameObject.SetActive(false);
		loggedInEdit.text = string.Empty;

		// The overlay is hidden even while a token login is still pending; waiting stays true, so
		// the buttons stay disabled until the callback.
		hidePanel.SetActive(false);
		processingWindow.SetActive(false);
	}

	void AutoLogin() {
		// The creds file holds "email,token", encrypted with the device identifier. A null result
		// means there is no saved login, so the register panel is shown. The file is written in
		// onLoginReceived and deleted on logout or when the server refuses its token.
		string emailAndTokenData = Utils.getStringFromFile(Application.persistentDataPath + "/creds.bin", encryptionKey);

		if (emailAndTokenData != null) {
			string[] values = emailAndTokenData.Split(',');
			emailString = values [0];
			cloud.loginToken (emailString, values [1]);
		} else {
			waiting = false;
			SetWaitingUISettings();

			SetNotLoggedInButtonsActive();
			OnClickRegisterSidePanel();
		}
	}

	#region Cloud callbacks
	/// <summary>
	/// A successful register immediately logs in with the returned token and unlocks the cloud-save
	/// reward. Waiting then stays set until that login's callbacks clear it.
	/// </summary>
	public void onRegisterReceived(bool success, bool exists, bool networkError, string nextToken) {
		if (success) {
			cloud.loginToken(emailString, nextToken);
			GameStats.instance.unlockCloudSaveReward = true;
			GameStats.instance.cloudPopUpShown = true;
			GameStats.instance.SaveDataToDisk();

			DeactivateAllMessages();
			messageRegisterSuccessful.SetActive(true);
			return;
		} 
		else if (exists) {
			DeactivateAllMessages();
			messageRegisterEmailTaken.SetActive(true);
		} else if (networkError) {
			DeactivateAllMessages();
			messageNetworkError.SetActive(true);
		}

		waiting = false;
		SetWaitingUISettings();
	}

	public void onLoginReceived(bool success, bool usedToken, bool networkError, string nextToken) {
		// A network error is handled before success is looked at, so a failed connection never
		// deletes the saved creds.
		if (networkError) {
			loggedInEdit.text = string.Empty;
			statusEdit.GetComponent<Localize>().SetTerm( "NotLoggedIn" );
			SetNotLoggedInButtonsActive();

			waiting = false;
			SetWaitingUISettings();

			DeactivateAllMessages();
			messageNetworkError.SetActive(true);

			return;
		}

		if (success) {
            // The file is rewritten with the newly returned token on each successful login, so it
            // always holds the latest token.
            string emailAndTokenData = emailString + "," + nextToken;
            Utils.saveToFile(emailAndTokenData, Application.persistentDataPath + "/creds.bin", encryptionKey);

			loggedInEdit.text = emailString;
			statusEdit.GetComponent<Localize>().SetTerm( "Waiting" );
			SetLoggedInButtonsActive();

			// Waiting stays set here; onListSlotsReceived clears it after the slot list arrives.
			OnClickCloudSaveSidePanel();

            allowSpamToggle.gameObject.SetActive(true);
			allowSpamToggle.isOn = cloud.isAllowSpam;

			GameStats.instance.unlockCloudSaveReward = true;
			GameStats.instance.cloudPopUpShown = true;
			GameStats.instance.SaveDataToDisk();

			cloud.listSlots();
		} 
		else if (usedToken) {
			// A refused saved token counts as a logout, which also deletes the creds file, so the
			// next start does not try it again.
			OnClickLogOutSidePanel();

			OnClickLogInSidePanel();

			waiting = false;
			SetWaitingUISettings();

			DeactivateAllMessages();
			messageLoginFailed.SetActive(true);
		} else {
			loggedInEdit.text = string.Empty;
			statusEdit.GetComponent<Localize>().SetTerm( "NotLoggedIn" );
			SetNotLoggedInButtonsActive();

			waiting = false;
			SetWaitingUISettings();

			DeactivateAllMessages();
			messageLoginFailed.SetActive(true);
		}
	}

	/// <summary>
	/// The result is not checked; the toggle keeps whatever state the user set.
	/// </summary>
	public void onSetSpamReceived(bool success) {
		waiting = false;
		SetWaitingUISettings();
	}

	public void onForgotPasswordReceived(string response) {
		DeactivateAllMessages();
		messageResetPasswordSent.SetActive(true);
		waiting = false;
		SetWaitingUISettings();
	}

	/// <summary>
	/// Only clears the waiting state; the credit count is not used.
	/// </summary>
	public void onCloudCreditsReceived(bool success, long credits) {
		waiting = false;
		SetWaitingUISettings();
	}

	public void onUploadReceived(bool success, int slot) {
		if (success) {
			DeactivateAllMessages();
			messageUploadSuccesful.SetActive(true);
		} else {
			DeactivateAllMessages();
			messageUploadFailed.SetActive(true);
		}

		waiting = false;
		SetWaitingUISettings();
	}

	public void onDownloadReceived(bool success, int slot) {
		if (success) {
			// The downloaded saves.gz is unpacked into the saves directory; slot text and game
			// stats are reloaded whether or not the download succeeded.
			SaveMaster.instance.DeCompressSavesDirectory();
			DeactivateAllMessages();
			messageDownloadSuccesful.SetActive(true);
		} else {
			DeactivateAllMessages();
			messageDownloadFailed.SetActive(true);
		}

		MainMenuUI.instance.SetSaveSlotsInfoText();
		if (GameStats.instance != null) {
			GameStats.instance.LoadData ();
		}
		waiting = false;
		SetWaitingUISettings();
	}

	public void onListSlotsReceived(bool success, List<CloudAccount.Slot> slots) {
		// A failed slot listing counts as a logout, which also deletes creds.bin.
		if (!success) {
			OnClickLogOutSidePanel();
			DeactivateAllMessages();
			messageNetworkError.SetActive(true);
			waiting = false;
			SetWaitingUISettings();
			return;
		}

		// Each slot overwrites the upload time, so the last slot in the list is the one shown.
		// With cloudVersionCode 5, a slot at version 6 triggers the update lock.
		foreach (CloudAccount.Slot slot in slots) {
			lastUploadEdit.text = slot.timeStamp.UnixTimeStampToDateTime().ToString();
			if (slot.versionCode > cloudVersionCode) {
				ApplicationVersionCheck(true);
			}
		}

		// Clears the old entries first so a new login does not duplicate survey items.
		ClearSurveyItems();

		surveys.myId = emailString;
		surveys.refreshOpenSurveys();

		waiting = false;
		SetWaitingUISettings();

		// Keeps the update message visible instead of replacing it with the login message.
		if (!needsUpdate) {
			DeactivateAllMessages();
			messageLoginSuccessful.SetActive(true);
		}
	}
	#endregion

	#region Survey callbacks
	/// <summary>
	/// Starts a chain: each id goes to getCanParticipate, then onCanParticipateReceived calls
	/// getSurvey, then onSurveyReceived adds the list item.
	/// </summary>
	public void onOpenListReceived(List<long> openSurveyIds) {
		foreach (long surveyId in openSurveyIds) {
			surveys.getCanParticipate(surveyId);
		}
	}

	public void onSurveyAnswersSent(long surveyId) {}

	public void onCanParticipateReceived(long surveyId, bool canParticipate) {
		if (canParticipate) {
			surveys.getSurvey(surveyId);
		}
	}

	/// <summary>
	/// Surveys are labelled with their type name; any other type is labelled "Poll".
	/// </summary>
	public void onSurveyReceived(SurveyService.Survey survey) {
		if (survey.type == SurveyService.SurveyType.Survey) {
			AddSurveyItem(survey.type.ToString(), survey);
		} else {
			AddSurveyItem("Poll", survey);
		}
	}
	#endregion

	#region Ui Actions
	/// <summary>
	/// The sections must be switched before SetSidePanelButtonColors, which reads their active
	/// state to choose the highlight.
	/// </summary>
	public void OnClickRegisterSidePanel() {
		DeactivateAllMessages();
		DeactivateAllSections();
		registerSection.SetActive(true);
		SetSidePanelButtonColors();
	}

	public void OnClickLogInSidePanel() {
		DeactivateAllMessages();
		DeactivateAllSections();
		loginSection.SetActive(true);
		SetSidePanelButtonColors();
	}

	/// <summary>
	/// Logging out is local: it resets the UI and deletes creds.bin, and no cloud call is made.
	/// </summary>
	public void OnClickLogOutSidePanel() {
		DeactivateAllMessages();
		DeactivateAllSections();
		SetSidePanelButtonColors();

		SetNotLoggedInButtonsActive();
		loggedInEdit.text = string.Empty;
		statusEdit.GetComponent<Localize>().SetTerm( "NotLoggedIn" );
		allowSpamToggle.gameObject.SetActive(false);

		if (System.IO.File.Exists(Application.persistentDataPath + "/creds.bin")) {
			System.IO.File.Delete(Application.persistentDataPath + "/creds.bin");
		}
	}

	public void OnClickCloudSaveSidePanel() {
		DeactivateAllMessages();
		DeactivateAllSections();
		cloudSaveSection.SetActive(true);
		SetSidePanelButtonColors();
	}

	public void OnClickFeedbackSidePanel() {
		DeactivateAllMessages();
		DeactivateAllSections();
		feedbackSection.SetActive(true);
		SetSidePanelButtonColors();
	}

	/// <summary>
	/// The email is kept after the request because onRegisterReceived logs in with it; the password
	/// fields are cleared at once.
	/// </summary>
	public void OnClickRegisterSubmit() {
		DeactivateAllMessages();

		if (string.IsNullOrEmpty(emailString) || string.IsNullOrEmpty(passwordString)) {
			return;
		}

		if (waiting) {
			return;
		}

		// CheckPasswordMatch compares the input fields' text, not the cached password strings.
		if (!CheckPasswordMatch()) {
			return;
		}

		cloud.register(emailString, passwordString);
		passwordString = string.Empty;
		registerPasswordEdit.text = passwordString;
		registerPasswordEdit.GetComponent<InputField>().text = string.Empty;
		registerRepeatPasswordEdit.text = passwordString;
		registerRepeatPasswordEdit.GetComponent<InputField>().text = string.Empty;

		waiting = true;
		SetWaitingUISettings();
	}

	/// <summary>
	/// Unlike registration, there is no empty-field check before the request is sent.
	/// </summary>
	public void OnClickLoginSubmit() {
		DeactivateAllMessages();

		if (waiting) {
			return;
		}

		cloud.login(emailString, passwordString);
		passwordString = string.Empty;
		loginPasswordEdit.text = passwordString;
		loginPasswordEdit.GetComponent<InputField>().text = string.Empty;

		waiting = true;
		SetWaitingUISettings();
	}

	public void OnClickLoginReset() {
		DeactivateAllMessages();

		if (waiting) {
			return;
		}

		if (emailString == null || emailString == string.Empty) {
			DeactivateAllMessages();
			messageWriteEmailFirst.SetActive(true);
			return;
		}

		cloud.forgotPassword(emailString);
		
		waiting = true;
		SetWaitingUISettings();
	}

	/// <summary>
	/// Waiting is set before the coroutine starts, so a second click during the delay is ignored.
	/// </summary>
	public void OnClickCloudSaveUpload() {
		DeactivateAllMessages();

		if (waiting) {
			return;
		}
		waiting = true;
		SetWaitingUISettings();

		StartCoroutine (ExecuteUpload ());
	}

	public void OnClickCloudSaveDownload() {
		// Checked before messages are cleared, so the update message stays on screen.
		if (needsUpdate) {
			return;
		}

		DeactivateAllMessages();

		if (waiting) {
			return;
		}

		waiting = true;
		SetWaitingUISettings();
		// Downloads always target slot 0, the same slot ExecuteUpload writes.
		cloud.downloadFile(0, SaveMaster.savesDirectoryPath + "/saves.gz");
	}

	public void OnSetAllowSpamToggled(Toggle toggle) {
		if (waiting) {
			return;
		}

		waiting = true;
		SetWaitingUISettings();
		cloud.setAllowSpam(toggle.isOn);
	}

	/// <summary>
	/// Edits are ignored while waiting so the email a pending callback saves or logs in with cannot
	/// change mid-request.
	/// </summary>
	public void OnEmailValueChanged(Text text) {
		if (waiting) {
			return;
		}
		emailString = text.GetComponent<InputField>().text;
		emailString = emailString.ToLower();
	}

	public void OnPasswordValueChanged(Text text) {
		if (waiting) {
			return;
		}
		passwordString = text.GetComponent<InputField>().text;
	}

	public void OnRepeatPasswordValueChanged(Text text) {
		if (waiting) {
			return;
		}
		repeatPasswordString = text.GetComponent<InputField>().text;
	}

	/// <summary>
	/// Always enables the setting, whatever the toggle shows; onSetSpamReceived clears waiting.
	/// </summary>
	public void OnSetSpam() {
		if (waiting) {
			return;
		}

		cloud.setAllowSpam(true);
		waiting = true;
		SetWaitingUISettings();
	}

	/// <summary>
	/// Works like a radio group: every icon is hidden and then only the chosen child's is shown;
	/// siblingID must be a valid child index.
	/// </summary>
	public void OnClickFeedbackChoice(GameObject parentChoiceObjects, int siblingID) {
		for (int i = 0; i < parentChoiceObjects.transform.childCount; i++) {
			parentChoiceObjects.transform.GetChild(i).Find("Icon").gameObject.SetActive(false);
		}

		parentChoiceObjects.transform.GetChild(siblingID).Find("Icon").gameObject.SetActive(true);
	}

	/// <summary>
	/// The answers are sent and the coroutine tears the form down at once; onSurveyAnswersSent does
	/// nothing, so no confirmation is awaited.
	/// </summary>
	public void OnClickSubmitFeedbackButton() {
		if (currentSelectedSurvey != null) {
			surveys.sendAnswers(currentSelectedSurvey);
			StartCoroutine(SendingFeedback());
		} else {
			DeactivateAllMessages();
			selectASurveyFirst.SetActive(true);
		}
	}
	#endregion

	private bool CheckPasswordMatch() {
		if (registerPasswordEdit.GetComponent<InputField>().text ==  registerRepeatPasswordEdit.GetComponent<InputField>().text) {
			return true;
		} else {
			DeactivateAllMessages();
			messageRegisterPasswordMisMatch.SetActive(true);

			return false;
		}
	}

	/// <summary>
	/// Called after every change to waiting so the overlay and button state follow it.
	/// </summary>
	private void SetWaitingUISettings() {
		if (waiting) {
			hidePanel.SetActive(true);
			processingWindow.SetActive(true);

			SetAllButtonsActivation(false);
		} else {
			hidePanel.SetActive(false);
			processingWindow.SetActive(false);

			SetAllButtonsActivation(true);
		}
	}

	/// <summary>
	/// Only the buttons listed here are toggled; the logout button, spam toggle and feedback submit
	/// button are left unchanged.
	/// </summary>
	private void SetAllButtonsActivation(bool activated) {
		registerButton.interactable = activated;
		loginButton.interactable = activated;
		cloudSaveButton.interactable = activated;
		feedbackButton.interactable = activated;
		registerSubmitButton.interactable = activated;
		loginResetButton.interactable = activated;
		loginSubmitButton.interactable = activated;
		backButton.interactable = activated;
	}

	public void DeactivateAllSections() {
		registerSection.SetActive(false);
		loginSection.SetActive(false);
		cloudSaveSection.SetActive(false);
		feedbackSection.SetActive(false);
	}

	public void DeactivateAllMessages() {
		messageRegisterSuccessful.SetActive(false);
		messageRegisterPasswordMisMatch.SetActive(false);
		messageRegisterEmailTaken.SetActive(false);
		messageLoginSuccessful.SetActive(false);
		messageLoginFailed.SetActive(false);
		messageResetPasswordSent.SetActive(false);
		messageDownloadSuccesful.SetActive(false);
		messageUploadSuccesful.SetActive(false);
		messageDownloadFailed.SetActive(false);
		messageUploadFailed.SetActive(false);
		messageNetworkError.SetActive(false);
		messageFeedbackSent.SetActive(false);
		compressCheckFailed.SetActive(false);
		selectASurveyFirst.SetActive(false);
		messageWriteEmailFirst.SetActive(false);
		messageUpdateGame.SetActive(false);
	}

	/// <summary>
	/// Resets all four to the default color, then highlights the first active section in the order
	/// register, login, cloud save, feedback.
	/// </summary>
	public void SetSidePanelButtonColors() {
		registerButton.GetComponent<Image>().color = MainMenuUI.instance.defaultButtonColor;
		loginButton.GetComponent<Image>().color = MainMenuUI.instance.defaultButtonColor;
		cloudSaveButton.GetComponent<Image>().color = MainMenuUI.instance.defaultButtonColor;
		feedbackButton.GetComponent<Image>().color = MainMenuUI.instance.defaultButtonColor;

		if (registerSection.activeSelf) {
			registerButton.GetComponent<Image>().color = MainMenuUI.instance.buttonSelectedColor;
		} else if (loginSection.activeSelf) {
			loginButton.GetComponent<Image>().color = MainMenuUI.instance.buttonSelectedColor;
		} else if (cloudSaveSection.activeSelf) {
			cloudSaveButton.GetComponent<Image>().color = MainMenuUI.instance.buttonSelectedColor;
		} else if (feedbackSection.activeSelf) {
			feedbackButton.GetComponent<Image>().color = MainMenuUI.instance.buttonSelectedColor;
		}
	}

	/// <summary>
	/// Hides every side button first so that only the logged-in set is visible.
	/// </summary>
	private void SetLoggedInButtonsActive() {
		DeActivateAllButtons();
		cloudSaveButton.gameObject.SetActive(true);
		feedbackButton.gameObject.SetActive(true);
		logoutButton.gameObject.SetActive(true);
	}

	private void SetNotLoggedInButtonsActive() {
		DeActivateAllButtons();
		registerButton.gameObject.SetActive(true);
		loginButton.gameObject.SetActive(true);
	}

	private void DeActivateAllButtons() {
		registerButton.gameObject.SetActive(false);
		loginButton.gameObject.SetActive(false);
		cloudSaveButton.gameObject.SetActive(false);
		feedbackButton.gameObject.SetActive(false);
		logoutButton.gameObject.SetActive(false);
	}

	#region Application Update
	/// <summary>
	/// Only the true case does anything: it hides all sections and buttons, leaving the update
	/// message as the only content.
	/// </summary>
	private void ApplicationVersionCheck(bool mustUpdate) {
		if (mustUpdate) {
			DeactivateAllMessages();
			DeActivateAllButtons();
			DeactivateAllSections();
			messageUpdateGame.SetActive(true);
			needsUpdate = true;
		}
	}
	#endregion

	#region News
	/// <summary>
	/// The field is set to null after one pass, so news items are created only once.
	/// </summary>
	private void RefreshNews() {
		if (news != null && news.isRefreshed) {
			List<AppNewsService.AppNews> refreshedNewsList = news.getNewsList;
			foreach (AppNewsService.AppNews appNews in refreshedNewsList) {
				CreateNewsItem(appNews.name, appNews.text, appNews.linkName, appNews.link);
			}

			news = null;
		}
	}

	/// <summary>
	/// Skips silently when no news container is assigned.
	/// </summary>
	private void CreateNewsItem(string name, string newsText, string linkName, string linkAddress) {
		if (newsScrollContent == null) {
			return;
		}

		GameObject NewItem = Instantiate(Resources.Load("UIElements/NewsItem")) as GameObject;
		NewItem.GetComponent<RectTransform>().SetParent (newsScrollContent.GetComponent<RectTransform>(), false);

		if (!string.IsNullOrEmpty(name)) {
			NewItem.transform.Find("Name").GetComponent<Text>().text = name;
		}

		if (!string.IsNullOrEmpty(newsText)) {
			NewItem.transform.Find("Text").GetComponent<Text>().text = newsText;
		}

		if (!string.IsNullOrEmpty(linkName)) {
			NewItem.transform.Find("LinkButton").transform.Find("Text").GetComponent<Text>().text = linkName;
		}

		// Without a link address the link button is hidden, and NewsItem gets no address.
		if (string.IsNullOrEmpty(linkAddress)) {
			NewItem.transform.Find("LinkButton").gameObject.SetActive(false);
		} else {
			NewItem.GetComponent<NewsItem>().linkAddress = linkAddress;
		}
	}
	#endregion

	#region Surveys
	/// <summary>
	/// Destroy is deferred to the end of the frame, so the child count stays stable while the loop
	/// runs.
	/// </summary>
	private void ClearSurveyItems() {
		if (surveyScrollContent != null) {
			for (int i = 0; i < surveyScrollContent.transform.childCount; i++) {
				Destroy(surveyScrollContent.transform.GetChild(i).gameObject);
			}
		}
	}

	/// <summary>
	/// The SurveyItem component keeps the survey so that the item can hand it back when selected.
	/// </summary>
	private void AddSurveyItem(string name, SurveyService.Survey survey) {
		GameObject newItem = Instantiate(Resources.Load("UIElements/SurveyItem")) as GameObject;
		newItem.GetComponent<RectTransform>().SetParent (surveyScrollContent.GetComponent<RectTransform>(), false);

		newItem.transform.Find("Text").GetComponent<Text>().text = name;
		
		newItem.GetComponent<SurveyItem>().survey = survey;
	}
	#endregion

	#region Feedback
	/// <summary>
	/// Each question gets a container; multiple choice adds one row per choice, free text adds a
	/// single text row, and other types get only the question header.
	/// </summary>
	public void BuildSurvey(SurveyService.Survey survey) {
		currentSelectedSurvey = survey;
		surveyScrollList.SetActive(false);
		feedbackScrollList.SetActive(true);

		foreach (SurveyService.Question q in survey.questions) {
			GameObject questionObject = AddChoiceQuestionObject(q.question);

			if (q.type == SurveyService.QuestionType.MultipleChoice) {
				foreach (SurveyService.Choice c in q.choices) {
					AddChoiceObjectForQuestionObject(questionObject, CloudManager.QuestionUIObject.Choice, survey, q, c);
				}
			}

			if (q.type == SurveyService.QuestionType.FreeText) {
				AddChoiceObjectForQuestionObject(questionObject, CloudManager.QuestionUIObject.Text, survey, q, null);
			}
		}
	}

	private GameObject AddChoiceQuestionObject(string question) {
		GameObject newItem = Instantiate(Resources.Load("UIElements/ChoiceQuestionObject")) as GameObject;
		newItem.GetComponent<RectTransform>().SetParent (feedbackScrollContent.GetComponent<RectTransform>(), false);
		newItem.transform.Find("Text").GetComponent<Text>().text = question;

		return newItem;
	}

	/// <summary>
	/// Rows are pinned to the top left and stacked downward inside the question's ChoiceObjects
	/// child.
	/// </summary>
	private void AddChoiceObjectForQuestionObject(GameObject questionObject, CloudManager.QuestionUIObject questionUIObject, SurveyService.Survey surveyObject, SurveyService.Question q, SurveyService.Choice c) {
		GameObject newItem = null;

		if (questionUIObject == CloudManager.QuestionUIObject.Choice) {
			newItem = Instantiate(Resources.Load("UIElements/ChoiceObject")) as GameObject;
		} else if (questionUIObject == CloudManager.QuestionUIObject.Text) {
			newItem = Instantiate(Resources.Load("UIElements/TextObject")) as GameObject;
		}

		newItem.GetComponent<RectTransform>().SetParent(questionObject.transform.Find("ChoiceObjects").GetComponent<RectTransform>(), false);
		
		newItem.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
		newItem.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
		newItem.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
		
		float padding = 10;
		float questionPadding = 30;
		float height = 0;

		if (newItem.transform.GetSiblingIndex() == 0) {
			height = 0;
		} else {
			// Sums every earlier row, since the new row is the last child. With padding 10 and two
			// rows of height 40, the third row lands at y = -100.
			for (int i = 0; i < questionObject.transform.Find("ChoiceObjects").transform.childCount - 1; i++) {
				height += questionObject.transform.Find("ChoiceObjects").transform.GetChild(i).GetComponent<RectTransform>().sizeDelta.y + padding;
			}
		}

		newItem.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -height, 0);
		
		newItem.GetComponent<ChoiceObject>().surveyObject = surveyObject;
		newItem.GetComponent<ChoiceObject>().q = q;
		newItem.GetComponent<ChoiceObject>().c = c;

		if (c != null) {
			newItem.transform.Find("Text").GetComponent<Text>().text = c.text;
		}

		// The container's minimum height is the question text, plus 30, plus each row and its
		// padding: text 50 with two rows of 40 gives 50 + 30 + 50 + 50 = 180.
		float minHeight = questionObject.transform.Find("Text").GetComponent<RectTransform>().sizeDelta.y;
		minHeight += questionPadding;

		for (int i = 0; i < questionObject.transform.Find("ChoiceObjects").transform.childCount; i++) {
			minHeight += questionObject.transform.Find("ChoiceObjects").transform.GetChild(i).GetComponent<RectTransform>().sizeDelta.y;
			minHeight += padding;
		}

		questionObject.GetComponent<LayoutElement>().minHeight = minHeight;
	}

	/// <summary>
	/// Removes the answered survey's list item and the question rows, then waits two seconds of
	/// real time before showing the sent message; no server result is awaited.
	/// </summary>
	IEnumerator SendingFeedback() {
		submitFeedbackButton.interactable = false;

		waiting = true;
		SetWaitingUISettings();
		Destroy(currentSelectedSurveyUIItem.gameObject);
		for (int i = 0; i < feedbackScrollContent.transform.childCount; i++) {
			Destroy(feedbackScrollContent.transform.GetChild(i).gameObject);
		}

		yield return new WaitForSecondsRealtime (2);

		waiting = false;
		SetWaitingUISettings();
		DeactivateAllMessages();
		messageFeedbackSent.SetActive(true);

		feedbackScrollList.SetActive(false);
		surveyScrollList.SetActive(true);
		currentSelectedSurvey = null;

		submitFeedbackButton.interactable = true;
	}
	#endregion

	/// <summary>
	/// The archive is built, checked to be non-empty and decompressed again as a round-trip check
	/// before uploading to slot 0 with the current version code; a failed check clears waiting
	/// here, otherwise onUploadReceived does.
	/// </summary>
	IEnumerator ExecuteUpload() {
		yield return new WaitForSecondsRealtime (0.2f);

		SaveMaster.instance.CompressSavesDirectory();

		FileInfo saveZipFileInfo = new FileInfo(SaveMaster.savesDirectoryPath + "/saves.gz");
		if (saveZipFileInfo.Length == 0) {
			DeactivateAllMessages();
			compressCheckFailed.SetActive(true);
			waiting = false;
			SetWaitingUISettings();
		} else if (!SaveMaster.instance.DeCompressSavesDirectory()) {
			DeactivateAllMessages();
			compressCheckFailed.SetActive(true);
			waiting = false;
			SetWaitingUISettings();
		} else {
			cloud.uploadFile(0, SaveMaster.savesDirectoryPath + "/saves.gz", cloudVersionCode);
		}
	}
}
