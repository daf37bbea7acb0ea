using MultiDordator;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One answer entry of a survey question: a choice to click, or a text field to type in. Either way
/// the answer is recorded on the question, where SurveyService.sendAnswers finds it.
/// </summary>
public class ChoiceObject : MonoBehaviour
{
	public SurveyService.Survey surveyObject;
	public SurveyService.Question q;
	public SurveyService.Choice c;

	void Awake ()
	{
		if (GetComponent<Button>() != null) {
			GetComponent<Button>().onClick.AddListener(OnClickChoice);
		}
		if (GetComponent<InputField>() != null) {
			GetComponent<InputField>().onValueChanged.AddListener(OnTextChanged);
		}
	}

	public void OnClickChoice ()
	{
		CloudManager.instance.OnClickFeedbackChoice(transform.parent.gameObject, transform.GetSiblingIndex());
		q.answer = c.text;
	}

	public void OnTextChanged (string text)
	{
		q.answer = text;
	}
}
