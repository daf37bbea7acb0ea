using MultiDordator;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A survey entry of the feedback list; a click opens its questions in the cloud panel.
/// </summary>
public class SurveyItem : MonoBehaviour
{
	public SurveyService.Survey survey;

	void Awake ()
	{
		GetComponent<Button>().onClick.AddListener(OnClickSurvey);
	}

	public void OnClickSurvey ()
	{
		CloudManager.instance.currentSelectedSurveyUIItem = gameObject;
		CloudManager.instance.BuildSurvey(survey);
	}
}
