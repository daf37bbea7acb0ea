using UnityEngine;

/// <summary>
/// Clears the fog of war in a circle of radius world units around itself while it exists.
/// </summary>
public class Revealer : MonoBehaviour
{
	public int radius;

	void Start ()
	{
		OwnFogOfWarManager.Instance.RegisterRevealer(this);
	}

	void OnDestroy ()
	{
		if (OwnFogOfWarManager.Instance != null) {
			OwnFogOfWarManager.Instance.UnRegisterRevealer(this);
		}
	}
}
