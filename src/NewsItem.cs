using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A news entry of the cloud panel; its LinkButton opens linkAddress.
/// </summary>
public class NewsItem : MonoBehaviour
{
	public string linkAddress;

	void Awake ()
	{
		transform.Find("LinkButton").GetComponent<Button>().onClick.AddListener(OnClickLink);
	}

	public void OnClickLink ()
	{
		Application.OpenURL(linkAddress);
	}
}
