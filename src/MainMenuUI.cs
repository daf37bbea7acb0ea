using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu: the side button colours of the cloud panel and the save-slot text.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
	public static MainMenuUI instance;

	public Color defaultButtonColor;
	public Color buttonSelectedColor;
	public Text saveSlotsText;

	void Awake ()
	{
		instance = this;
	}

	/// <summary>
	/// One line per save file with its last-write time; the packed saves.gz is not a save.
	/// </summary>
	public void SetSaveSlotsInfoText ()
	{
		string info = string.Empty;
		foreach (string file in Directory.GetFiles(SaveMaster.savesDirectoryPath)) {
			if (Path.GetFileName(file) != "saves.gz") {
				info += Path.GetFileName(file) + " " + File.GetLastWriteTime(file) + "\n";
			}
		}
		saveSlotsText.text = info == string.Empty ? "No saves" : info;
	}
}
