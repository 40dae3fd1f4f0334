using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using raksha;

/// <summary>
/// The game's config database: its version and its level names.
/// </summary>
[ProtoContract]
public class GameConfig : RakshaDatabase
{
	[ProtoMember(1)] public string Version;
	[ProtoMember(2)] public List<string> Levels = new List<string>();

	public override string GetVersion() { return Version; }
	public override void SetVersion(string version) { Version = version; }
}

/// <summary>
/// Plays the game's part: prints the loaded config, then, given VERSION and LEVELs, applies and
/// saves them as the game's server would send them, and reads them back as at the next launch.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		var handle = Open();
		Print(handle);
		if (args.Length == 0)
		{
			return;
		}
		var config = new GameConfig { Version = args[0], Levels = args.Skip(1).ToList() };
		var stream = new MemoryStream();
		Serializer.Serialize(stream, config);
		var bytes = stream.ToArray();
		handle.Set(bytes);
		handle.Save(bytes);
		Console.WriteLine("Saved to " + handle.GetCachePath());
		Print(Open());
	}

	static ConfigHandle<GameConfig> Open()
	{
		var handle = new ConfigHandle<GameConfig>(new RakshaRoot(), new RakshaRoot());
		handle.ConfigChanged += () => Console.WriteLine("ConfigChanged");
		return handle;
	}

	static void Print(ConfigHandle<GameConfig> handle)
	{
		var levels = handle.Data.Levels.OrderBy(level => level, Comparer<string>.Create(ConfigUtils.NaturalSortCompare));
		Console.WriteLine("version: " + handle.VersionForServer + ", checksum: " + handle.Checksum);
		Console.WriteLine("levels: " + string.Join(" ", levels));
	}
}
