using UnityEngine;

/// <summary>
/// Plays the game's sound clips through the AudioSource beside it; clips holds one per SoundClip.
/// </summary>
public class SoundManager : MonoBehaviour
{
	public static SoundManager instance;

	public enum SoundClip {
		GeneralButtonClick
	}

	public AudioClip[] clips;

	void Awake ()
	{
		instance = this;
	}

	public void PlaySound (SoundClip clip)
	{
		GetComponent<AudioSource>().PlayOneShot(clips[(int)clip]);
	}
}
