using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Reads and writes the saves folder: the game stats file, and saves.gz, the packed copy of the
/// folder that the cloud panel uploads and downloads. Must be awake before GameStats.
/// </summary>
public class SaveMaster : MonoBehaviour
{
	public static SaveMaster instance;

	public static string savesDirectoryPath {
		get { return Application.persistentDataPath + "/saves"; }
	}

	static string GameStatsPath {
		get { return savesDirectoryPath + "/gamestats.xml"; }
	}

	static string ArchivePath {
		get { return savesDirectoryPath + "/saves.gz"; }
	}

	void Awake ()
	{
		instance = this;
		Directory.CreateDirectory(savesDirectoryPath);
	}

	public void SaveGameStats ()
	{
		using (FileStream stream = File.Create(GameStatsPath)) {
			new XmlSerializer(typeof(SavedGameStats)).Serialize(stream, GameStats.instance.savedGameStats);
		}
	}

	/// <summary>
	/// A new snapshot when nothing has been saved yet.
	/// </summary>
	public void LoadGameStats ()
	{
		if (!File.Exists(GameStatsPath)) {
			GameStats.instance.savedGameStats = new SavedGameStats();
			return;
		}

		using (FileStream stream = File.OpenRead(GameStatsPath)) {
			GameStats.instance.savedGameStats = (SavedGameStats)new XmlSerializer(typeof(SavedGameStats)).Deserialize(stream);
		}
	}

	/// <summary>
	/// Packs every file of the saves folder but saves.gz itself: a count, then name, length and bytes
	/// of each file, gzipped.
	/// </summary>
	public void CompressSavesDirectory ()
	{
		string[] files = Directory.GetFiles(savesDirectoryPath).Where(file => Path.GetFileName(file) != "saves.gz").ToArray();
		using (BinaryWriter writer = new BinaryWriter(new GZipStream(File.Create(ArchivePath), CompressionMode.Compress))) {
			writer.Write(files.Length);
			foreach (string file in files) {
				byte[] data = File.ReadAllBytes(file);
				writer.Write(Path.GetFileName(file));
				writer.Write(data.Length);
				writer.Write(data);
			}
		}
	}

	/// <summary>
	/// Unpacks saves.gz into the saves folder. Every file is read before any is written, so a damaged
	/// archive writes nothing and gives false, as a missing one does.
	/// </summary>
	public bool DeCompressSavesDirectory ()
	{
		if (!File.Exists(ArchivePath)) {
			return false;
		}

		System.Collections.Generic.Dictionary<string, byte[]> files = new System.Collections.Generic.Dictionary<string, byte[]>();
		try {
			using (BinaryReader reader = new BinaryReader(new GZipStream(File.OpenRead(ArchivePath), CompressionMode.Decompress))) {
				for (int count = reader.ReadInt32(); count > 0; count--) {
					string name = reader.ReadString();
					files[name] = reader.ReadBytes(reader.ReadInt32());
				}
			}
		} catch (System.Exception) {
			return false;
		}

		foreach (var file in files) {
			File.WriteAllBytes(savesDirectoryPath + "/" + Path.GetFileName(file.Key), file.Value);
		}
		return true;
	}
}
