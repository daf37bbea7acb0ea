using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Steps the game speed Normal, 2x, 4x and back to Normal, and shows it on its Text.
/// </summary>
public class GameSpeedButton : MonoBehaviour
{
	void Awake ()
	{
		GetComponent<Button>().onClick.AddListener(OnClickGameSpeed);
	}

	public void OnClickGameSpeed ()
	{
		if (PauseScript.instance.gameSpeed == PauseScript.GameSpeed.Normal) {
			PauseScript.instance.gameSpeed = PauseScript.GameSpeed.twoX;
		} else if (PauseScript.instance.gameSpeed == PauseScript.GameSpeed.twoX) {
			PauseScript.instance.gameSpeed = PauseScript.GameSpeed.fourX;
		} else {
			PauseScript.instance.gameSpeed = PauseScript.GameSpeed.Normal;
		}
		PauseScript.instance.SetGameSpeed();
	}

	public void SetGameSpeedButtonUI ()
	{
		GetComponent<Text>().text = PauseScript.instance.gameSpeed.ToString();
	}
}
