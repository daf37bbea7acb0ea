/*
 * Destroys its game object after duration seconds, extended by an attached AreaOfEffect's
 * effectDuration.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
	
	public float duration;

	// Use this for initialization
	void Start ()
	{
		if(GetComponent<AreaOfEffect>() != null)
			duration += GetComponent<AreaOfEffect> ().effectDuration;
		Destroy (gameObject, duration);
	}
	
	
}
