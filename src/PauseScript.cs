/*
 * Controls game speed and pausing through Time.timeScale, keeping the paused flag, the paused text
 * and the speed button in step. gameSpeed holds the chosen speed and SetGameSpeed applies it.
 * GuaranteedPause only zeroes timeScale and leaves gameSpeed alone, so a later SetGameSpeed call
 * restores the earlier speed.
 */
using UnityEngine;

public class PauseScript : MonoBehaviour
{
	public static PauseScript instance;
	public bool paused;
	public GameSpeed gameSpeed;

	public	enum GameSpeed
	{
		Normal,
		twoX,
		fourX,
		Paused
		

	}

	void Awake ()
	{
		instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		// Starts paused, then records Normal so that the first unpause runs at normal speed.
		GuaranteedPause ();
		gameSpeed = GameSpeed.Normal;
	}

	public void SlowMotion (bool slowedDown)
	{
		if (slowedDown == true) {
			// Sets timeScale directly without touching gameSpeed, so releasing slow motion gives 1
			// even after a 2x or 4x choice.
			Time.timeScale = 0.2f;
		} else {
			Time.timeScale = 1f;
		}
		
	}

	/// <summary>
	/// When timeScale is zero but gameSpeed is not Paused (after GuaranteedPause), the stored speed
	/// comes back; otherwise unpausing falls back to Normal.
	/// </summary>
	public void TogglePause ()
	{
		SoundManager.instance.PlaySound (SoundManager.SoundClip.GeneralButtonClick);
		// Toggles pause
		if (Time.timeScale != 0) {
						// Pause the game
						gameSpeed = GameSpeed.Paused;
						SetGameSpeed ();


				} else if(gameSpeed != GameSpeed.Paused) {
						// Unpause game
						SetGameSpeed();
			
				}
		else{
						// Unpause game
						gameSpeed = GameSpeed.Normal;
						SetGameSpeed();
				}
	}
	
	public void GuaranteedPause ()
	{
		paused = true;
		if (Time.timeScale != 0)
						Time.timeScale = 0;
		
		UIVisibilityManager.instance.gamePausedText.SetActive (true);
	}
	public void UnPauseAndReturnToPrevious()
	{
		if (Time.timeScale == 0)
		{
			SetGameSpeed();
		}
	}
	public void SetGameSpeed()
	{
		if (gameSpeed == GameSpeed.Normal)
		{
			paused = false;
			Time.timeScale = 1;
			
			
			UIVisibilityManager.instance.gamePausedText.SetActive (false);
			UIVisibilityManager.instance.gameSpeedButton.GetComponent<GameSpeedButton>().SetGameSpeedButtonUI();
			
		}
		else if (gameSpeed == GameSpeed.twoX)
		{
			paused = false;
			Time.timeScale = 2;
			
			
			UIVisibilityManager.instance.gamePausedText.SetActive (false);
			UIVisibilityManager.instance.gameSpeedButton.GetComponent<GameSpeedButton>().SetGameSpeedButtonUI();
		}
		else if (gameSpeed == GameSpeed.fourX)
		{
			paused = false;
			Time.timeScale = 4;
			
			
			UIVisibilityManager.instance.gamePausedText.SetActive (false);
			UIVisibilityManager.instance.gameSpeedButton.GetComponent<GameSpeedButton>().SetGameSpeedButtonUI();
		}
		else if (gameSpeed == GameSpeed.Paused)
		{
			paused = true;
			Time.timeScale = 0;
			UIVisibilityManager.instance.gamePausedText.SetActive (true);
			UIVisibilityManager.instance.gameSpeedButton.GetComponent<GameSpeedButton>().SetGameSpeedButtonUI();
		}
	}
}
