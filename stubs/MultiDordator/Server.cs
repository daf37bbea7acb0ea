// Stand-in for the MultiDordator cloud service: its server is a folder on this machine, named by
// CLOUD_SERVER_DIR, that holds plain JSON and text files. When the variable is unset or the folder
// is missing, every request answers as a network error. Utils is the service's file helper.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MultiDordator
{
	internal static class Server
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

		public static string Dir {
			get {
				string dir = Environment.GetEnvironmentVariable("CLOUD_SERVER_DIR");
				return dir != null && Directory.Exists(dir) ? dir : null;
			}
		}

		public static string File(string path) { return Path.Combine(Dir, path); }

		public static T Read<T>(string path) { return System.IO.File.Exists(File(path)) ? JsonSerializer.Deserialize<T>(System.IO.File.ReadAllText(File(path)), options) : default(T); }

		public static void Write(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File(path)));
			System.IO.File.WriteAllText(File(path), JsonSerializer.Serialize(value, options));
		}

		public static void Append(string path, params string[] fields)
		{
			if (Dir != null)
				System.IO.File.AppendAllText(File(path), DateTime.UtcNow.ToString("o") + "\t" + string.Join("\t", fields) + "\n");
		}

		/// <summary>Runs a request on a later frame, as a reply over the network would come: offline
		/// when there is no server, else online.</summary>
		public static IEnumerator Later(Action offline, Action online)
		{
			yield return null;
			if (Dir == null)
				offline();
			else
				online();
		}
	}

	public static class Utils
	{
		/// <summary>Writes the text encrypted (AES-GCM) with a key derived from the given one.</summary>
		public static void saveToFile(string text, string path, string key)
		{
			byte[] nonce = RandomNumberGenerator.GetBytes(12), plain = Encoding.UTF8.GetBytes(text), cipher = new byte[plain.Length], tag = new byte[16];
			using (AesGcm aes = new AesGcm(Key(key), 16))
				aes.Encrypt(nonce, plain, cipher, tag);
			System.IO.File.WriteAllBytes(path, nonce.Concat(tag).Concat(cipher).ToArray());
		}

		/// <summary>The text, or null when the file is missing or the key does not open it.</summary>
		public static string getStringFromFile(string path, string key)
		{
			if (!System.IO.File.Exists(path))
				return null;
			byte[] data = System.IO.File.ReadAllBytes(path), plain = new byte[Math.Max(0, data.Length - 28)];
			try {
				using (AesGcm aes = new AesGcm(Key(key), 16))
					aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
			} catch (Exception e) when (e is CryptographicException || e is ArgumentException) {
				return null;
			}
			return Encoding.UTF8.GetString(plain);
		}

		static byte[] Key(string key) { return SHA256.HashData(Encoding.UTF8.GetBytes(key)); }

		public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp) { return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime; }
	}
}
