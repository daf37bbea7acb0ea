// Stand-in for the Unity engine's UI and events (UnityEngine.UI, UnityEngine.Events): only the
// members that the project calls. A click is the start's part: it fires onClick only when the button
// is interactable.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		UnityAction calls;
		public void AddListener(UnityAction call) { calls += call; }
		public void Invoke() { calls?.Invoke(); }
	}

	public class UnityEvent<T0>
	{
		UnityAction<T0> calls;
		public void AddListener(UnityAction<T0> call) { calls += call; }
		public void Invoke(T0 arg0) { calls?.Invoke(arg0); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	/// <summary>onValueChanged fires whenever isOn changes, from a click or from code.</summary>
	public class Toggle : Selectable
	{
		bool on;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		public bool isOn {
			get { return on; }
			set {
				if (on != value) {
					on = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	/// <summary>onValueChanged fires whenever text changes, from typing or from code.</summary>
	public class InputField : Selectable
	{
		string value = "";
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();

		public string text {
			get { return value; }
			set {
				if (this.value != value) {
					this.value = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Image : MonoBehaviour
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class LayoutElement : MonoBehaviour
	{
		public float minHeight;
	}
}
