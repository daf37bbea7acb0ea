using UnityEngine;

/// <summary>
/// An effect that lasts effectDuration seconds on top of its particles' own duration.
/// </summary>
public class AreaOfEffect : MonoBehaviour
{
	public float effectDuration;
}
