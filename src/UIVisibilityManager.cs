using UnityEngine;

/// <summary>
/// The battle HUD objects that other scripts show and hide.
/// </summary>
public class UIVisibilityManager : MonoBehaviour
{
	public static UIVisibilityManager instance;

	public GameObject gamePausedText;
	public GameObject gameSpeedButton;

	void Awake ()
	{
		instance = this;
	}
}
