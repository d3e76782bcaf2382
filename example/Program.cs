using System.IO;
using UnityEngine;

// The start: dotnet run --project example -- [SCRIPT] [DATA]; an empty SCRIPT runs 120 frames without one.
public static class Program
{
	public static void Main(string[] args)
	{
		string data = Path.GetFullPath(args.Length > 1 ? args[1] : "save");
		Directory.CreateDirectory(data);
		Application.persistentDataPath = data;

		Scenes.Register();
		Engine.Start("00 GameManager");

		ScriptPlayer player = args.Length > 0 && args[0].Length > 0 ? ScriptPlayer.Load(args[0]) : new ScriptPlayer(new string[0]);
		player.Run();
	}
}
