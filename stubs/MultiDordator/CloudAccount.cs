// Stand-in for the MultiDordator cloud service's account client. An account is the server folder's
// accounts/EMAIL/account.json (password hash, token, allow-spam flag, slots) with each slot's bytes
// beside it as slotN. Replies come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace MultiDordator
{
	public class CloudAccount : MonoBehaviour
	{
		public interface CloudCallback
		{
			void onRegisterReceived(bool success, bool exists, bool networkError, string nextToken);
			void onLoginReceived(bool success, bool usedToken, bool networkError, string nextToken);
			void onSetSpamReceived(bool success);
			void onForgotPasswordReceived(string response);
			void onUploadReceived(bool success, int slot);
			void onDownloadReceived(bool success, int slot);
			void onListSlotsReceived(bool success, List<Slot> slots);
		}

		public class Slot
		{
			public long timeStamp;
			public int versionCode;
		}

		class Account
		{
			public string passwordHash;
			public string token;
			public bool allowSpam;
			public Dictionary<int, Slot> slots = new Dictionary<int, Slot>();
		}

		CloudCallback callback;
		string email;
		public bool isAllowSpam;

		public void setApp(string appId, string secret, CloudCallback callback) { this.callback = callback; }

		public void register(string email, string password)
		{
			Request(() => callback.onRegisterReceived(false, false, true, null), () => {
				if (Load(email) != null) {
					callback.onRegisterReceived(false, true, false, null);
					return;
				}
				Account account = new Account { passwordHash = Hash(email, password), token = Guid.NewGuid().ToString("N") };
				Save(email, account);
				callback.onRegisterReceived(true, false, false, account.token);
			});
		}

		public void login(string email, string password) { LogIn(email, false, account => account.passwordHash == Hash(email, password)); }

		public void loginToken(string email, string token) { LogIn(email, true, account => account.token == token); }

		/// <summary>A login hands out a new token, so the one before it stops working.</summary>
		void LogIn(string email, bool usedToken, Func<Account, bool> check)
		{
			Request(() => callback.onLoginReceived(false, usedToken, true, null), () => {
				Account account = Load(email);
				if (account == null || !check(account)) {
					callback.onLoginReceived(false, usedToken, false, null);
					return;
				}
				this.email = email;
				account.token = Guid.NewGuid().ToString("N");
				isAllowSpam = account.allowSpam;
				Save(email, account);
				callback.onLoginReceived(true, usedToken, false, account.token);
			});
		}

		/// <summary>Records the request as a line of the server's resets.txt.</summary>
		public void forgotPassword(string email)
		{
			Request(() => callback.onForgotPasswordReceived("network error"), () => {
				if (Load(email) == null) {
					callback.onForgotPasswordReceived("unknown email");
					return;
				}
				Server.Append("resets.txt", email);
				callback.onForgotPasswordReceived("reset sent");
			});
		}

		public void setAllowSpam(bool allowSpam)
		{
			WithAccount(() => callback.onSetSpamReceived(false), account => {
				account.allowSpam = isAllowSpam = allowSpam;
				Save(email, account);
				callback.onSetSpamReceived(true);
			});
		}

		public void listSlots()
		{
			WithAccount(() => callback.onListSlotsReceived(false, null),
				account => callback.onListSlotsReceived(true, account.slots.OrderBy(s => s.Key).Select(s => s.Value).ToList()));
		}

		public void uploadFile(int slot, string path, int versionCode)
		{
			WithAccount(() => callback.onUploadReceived(false, slot), account => {
				File.Copy(path, SlotFile(slot), true);
				account.slots[slot] = new Slot { timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), versionCode = versionCode };
				Save(email, account);
				callback.onUploadReceived(true, slot);
			});
		}

		public void downloadFile(int slot, string path)
		{
			WithAccount(() => callback.onDownloadReceived(false, slot), account => {
				bool found = account.slots.ContainsKey(slot) && File.Exists(SlotFile(slot));
				if (found)
					File.Copy(SlotFile(slot), path, true);
				callback.onDownloadReceived(found, slot);
			});
		}

		void Request(Action offline, Action online) { StartCoroutine(Server.Later(offline, online)); }

		/// <summary>Slot and flag requests need a login; without one they fail as offline ones do.</summary>
		void WithAccount(Action failed, Action<Account> online)
		{
			Request(failed, () => {
				Account account = email == null ? null : Load(email);
				if (account == null)
					failed();
				else
					online(account);
			});
		}

		static Account Load(string email) { return Server.Read<Account>(Path.Combine("accounts", email + "", "account.json")); }

		static void Save(string email, Account account) { Server.Write(Path.Combine("accounts", email, "account.json"), account); }

		string SlotFile(int slot) { return Server.File(Path.Combine("accounts", email, "slot" + slot)); }

		static string Hash(string email, string password) { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email + ":" + password))); }
	}
}
