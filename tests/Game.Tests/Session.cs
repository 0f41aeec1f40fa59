using System;
using System.IO;
using GameServerStandIn;
using PlayerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One run of the game as the program joins it: the game server stand-in, and the player (the engine's part)
/// with its own PlayerPrefs file. Commands are the player's typed ones.
/// </summary>
public sealed class Session : IDisposable
{
	public StandInServer Server;
	public GamePlayer Player;
	public Account Account;
	public string Prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

	Session() { }

	/// <summary>A device that never ran the game, at the login screen of the preload; editData may change a copy of
	/// the server's data folder first.</summary>
	public static Session NewDevice(Action<string> editData = null)
	{
		Session s = new Session();
		s.StartServer(editData);
		s.StartGame();
		s.Player.Execute("wait 3");
		return s;
	}

	/// <summary>A player whose device signed up before (setup may change the account first, editData the server's
	/// data as for NewDevice), signed in automatically and past "tap to start", in the main menu.</summary>
	public static Session Returning(Action<Account> setup = null, Action<string> editData = null)
	{
		Session s = new Session();
		s.StartServer(editData);
		string device = Guid.NewGuid().ToString("N");
		s.Account = s.Server.NewAccount("DEV:" + device);
		s.Account.Me["TutorialStage"] = TutorialController.COMPLETED_TUTORIAL_ID;
		s.Account.Me["Xp"] = 2000;
		if (setup != null) setup(s.Account);
		PlayerPrefs.FilePath = s.Prefs;
		PlayerPrefs.SetString("DeviceToken", device);
		PlayerPrefs.SetString("explore_fleet", "1");
		s.StartGame();
		s.Player.Execute("wait 3");
		s.Do("click PreloadController.StartButtonClick");
		EngineLoop.RunUntil(() => s.Scene == "main_menu", 10);
		return s;
	}

	void StartServer(Action<string> editData = null)
	{
		string data = null;
		if (editData != null)
		{
			data = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
				File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
			editData(data);
		}
		Server = new StandInServer(data);
		Server.Start();
	}

	void StartGame()
	{
		Debug.Quiet = true;
		Player = GamePlayer.Start(Server.Address, Prefs);
	}

	public string Scene { get { return SceneManager.GetActiveScene().name; } }

	/// <summary>Runs a typed command; fails on any exception the game's code raised meanwhile.</summary>
	public string Do(string command)
	{
		string output = Player.Execute(command);
		if (output.Contains("\n! ") || output.StartsWith("error") || output.StartsWith("no public"))
			throw new Exception("'" + command + "' gave: " + output);
		return output;
	}

	public void Dispose()
	{
		Server.Stop();
		if (File.Exists(Prefs)) File.Delete(Prefs);
	}
}
