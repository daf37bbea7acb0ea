// Stand-in for the I2 Localization package's Localize component. The project holds no language
// data, so a term is shown as it is on the object's Text.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public string Term;

		public void SetTerm(string primary)
		{
			Term = primary;
			GetComponent<Text>().text = primary;
		}
	}
}
