/*
 * Tests ConfigHandle<TestConfig> against a fresh temporary folder that serves as both the data
 * path and the persistent path. Each test writes baked and cached config files where the handle
 * looks for them, then checks which file wins and what Version, Checksum and the events report.
 * The last two tests cover the checksum and natural-sort helpers on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ProtoBuf;
using raksha;
using UnityEngine;
using Xunit;

/// <summary>
/// The smallest database the handle can load: only the version, as protobuf member 1, which Bytes
/// fills in.
/// </summary>
[ProtoContract]
public class TestConfig : RakshaDatabase
{
	[ProtoMember(1)] public string Version;

	public override string GetVersion() { return Version; }
	public override void SetVersion(string version) { Version = version; }
}

public class ExpiredHandle : ConfigHandle<TestConfig>
{
	public ExpiredHandle() : base(new RakshaRoot(), new RakshaRoot()) { }
	/// <summary>
	/// Forcing expiry lets a test show that an existing cache is skipped and removed in favour of
	/// the baked file.
	/// </summary>
	protected override bool IsCacheExpired() { return true; }
}

// Application is static, so every test lives in this one class and runs one at a time.
public class ConfigHandleTests : IDisposable
{
	/// <summary>
	/// One byte that protobuf parsing rejects; Set throws on it, and loading it from disk falls
	/// back or logs a warning.
	/// </summary>
	static readonly byte[] Corrupt = { 0xFF };
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder and no files
	/// leak between tests.
	/// </summary>
	readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
	/// <summary>
	/// Loading waits until first access: FreshInstallLoadsEmptyDataOnce subscribes after
	/// construction and still sees ConfigChanged exactly once.
	/// </summary>
	readonly ConfigHandle<TestConfig> _handle = new ConfigHandle<TestConfig>(new RakshaRoot(), new RakshaRoot());

	public ConfigHandleTests()
	{
		Directory.CreateDirectory(Path.Combine(_dir, "Resources"));
		// Application is static and tests change isEditor and version, so every test resets it
		// here.
		Application.dataPath = _dir;
		Application.persistentDataPath = _dir;
		Application.isEditor = false;
	}

	public void Dispose()
	{
		Directory.Delete(_dir, true);
	}

	static byte[] Bytes(string version)
	{
		var stream = new MemoryStream();
		Serializer.Serialize(stream, new TestConfig { Version = version });
		return stream.ToArray();
	}

	byte[] Bake(byte[] bytes)
	{
		// Writing through the handle's own path getters keeps tests right wherever those paths
		// point.
		File.WriteAllBytes(_handle.GetBakedFilePath(), bytes);
		return bytes;
	}

	byte[] Cache(byte[] bytes)
	{
		File.WriteAllBytes(_handle.GetCachePath(), bytes);
		return bytes;
	}

	[Fact]
	public void FreshInstallLoadsEmptyDataOnce()
	{
		int changed = 0;
		_handle.ConfigChanged += () => changed++;
		Assert.NotNull(_handle.Data);
		// Repeated reads return the same loaded instance rather than reloading.
		Assert.Same(_handle.Data, _handle.Data);
		Assert.Null(_handle.Version);
		Assert.Null(_handle.Checksum);
		Assert.Equal(1, changed);
	}

	[Fact]
	public void LoadsBakedThenCachedWithTheirChecksums()
	{
		var baked = Bake(Bytes("b1"));
		int checkBake = 0;
		_handle.CheckBake += () => checkBake++;
		// Set before the first load, so the baked load runs in editor mode and raises CheckBake
		// once.
		Application.isEditor = true;
		Assert.Equal("b1", _handle.Version);
		Assert.Equal(ChecksumCalculator.Calc(baked), _handle.Checksum);
		Assert.Equal(1, checkBake);

		// A corrupt cache file falls back to the baked data and its checksum.
		Cache(Corrupt);
		var handle = new ConfigHandle<TestConfig>(new RakshaRoot(), new RakshaRoot());
		Assert.Equal("b1", handle.Version);
		Assert.Equal(ChecksumCalculator.Calc(baked), handle.Checksum);

		var cached = Cache(Bytes("c1"));
		handle = new ConfigHandle<TestConfig>(new RakshaRoot(), new RakshaRoot());
		Assert.Equal("c1", handle.Version);
		Assert.Equal(ChecksumCalculator.Calc(cached), handle.Checksum);
	}

	[Fact]
	public void SetAppliesBytesAndCorruptBytesChangeNothing()
	{
		int changed = 0;
		_handle.ConfigChanged += () => changed++;
		var bytes = Bytes("v2");
		_handle.Set(bytes);
		Assert.Equal(1, changed);
		Assert.Equal("v2", _handle.Data.Version);
		Assert.Equal("v2", _handle.Version);
		Assert.Equal(ChecksumCalculator.Calc(bytes), _handle.Checksum);

		var data = _handle.Data;
		// A failed Set must leave the previous Data and Checksum in place.
		Assert.ThrowsAny<Exception>(() => _handle.Set(Corrupt));
		Assert.Same(data, _handle.Data);
		Assert.Equal(ChecksumCalculator.Calc(bytes), _handle.Checksum);
	}

	[Fact]
	public void SaveWritesTheCacheOutsideTheEditor()
	{
		var bytes = Bytes("v3");
		// In the editor, Save writes no cache file.
		Application.isEditor = true;
		_handle.Save(bytes);
		Assert.False(File.Exists(_handle.GetCachePath()));

		Application.isEditor = false;
		_handle.Save(bytes);
		Assert.Equal(bytes, File.ReadAllBytes(_handle.GetCachePath()));
		Assert.Equal(ChecksumCalculator.Calc(bytes), _handle.Checksum);
	}

	[Fact]
	public void DataBytesPrefersCacheThenBaked()
	{
		Assert.Null(_handle.DataBytes());
		var baked = Bake(Bytes("b1"));
		Assert.Equal(baked, _handle.DataBytes());
		var cached = Cache(Bytes("c1"));
		Assert.Equal(cached, _handle.DataBytes());
	}

	[Fact]
	public void DeletedOrExpiredCacheFallsBackToBaked()
	{
		Bake(Bytes("b1"));
		Cache(Bytes("c1"));
		Assert.Equal("c1", _handle.Version);
		_handle.DeleteCached();
		_handle.Reload();
		Assert.Equal("b1", _handle.Version);

		Cache(Bytes("c1"));
		// Both handles read the same static Application paths, so the cache file removed is the
		// one written just above.
		Assert.Equal("b1", new ExpiredHandle().Load().Version);
		Assert.False(File.Exists(_handle.GetCachePath()));
	}

	[Fact]
	public void CorruptBakedGivesEmptyDataAndDeleteBakedRemovesIt()
	{
		Bake(Corrupt);
		var error = new StringWriter();
		// Standard error is captured here because Logger writes its warnings there.
		Console.SetError(error);
		Assert.Null(_handle.Version);
		Assert.Null(_handle.Checksum);
		Assert.Contains("[WARN]", error.ToString());

		_handle.DeleteBaked();
		Assert.False(File.Exists(_handle.GetBakedFilePath()));
	}

	[Fact]
	public void PrepToForBakingStampsTheAppVersion()
	{
		Application.version = "1.2";
		var config = new TestConfig();
		// The stamp is "baked-" followed by Application.version.
		Assert.True(_handle.PrepToForBaking(config, false));
		Assert.Equal("baked-1.2", config.Version);
	}

	[Fact]
	public void VersionForServerIsFakedInTheEditorOnly()
	{
		_handle.Set(Bytes("v1"));
		_handle.FakeVersionForServer = "fake";
		Assert.Equal("v1", _handle.VersionForServer);
		// FakeVersionForServer is ignored until isEditor is true.
		Application.isEditor = true;
		Assert.Equal("fake", _handle.VersionForServer);
	}

	[Fact]
	public void HandleInGameMissingDataRaisesTheEvent()
	{
		var seen = new List<object>();
		_handle.OnInGameMissingData += (table, key, value) => seen.AddRange(new[] { table, key, value });
		_handle.HandleInGameMissingData("levels", "level9", 3);
		Assert.Equal(new object[] { "levels", "level9", 3 }, seen);
	}

	[Fact]
	public void ChecksumIsLowercaseMd5()
	{
		// The well-known MD5 of "abc", written as lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ChecksumCalculator.Calc(Encoding.ASCII.GetBytes("abc")));
	}

	[Fact]
	public void NaturalSortComparesDigitRunsByValue()
	{
		Assert.True(ConfigUtils.NaturalSortCompare("a9", "a10") < 0);
		Assert.Equal(0, ConfigUtils.NaturalSortCompare("Level", "lEVEL"));
		Assert.True(ConfigUtils.NaturalSortCompare("ab", "abc") < 0);
		Assert.True(ConfigUtils.NaturalSortCompare("abc", "ab") > 0);

		// This digit run is too large for a long, yet it still sorts after "a1".
		var names = new List<string> { "a12345678901234567890", "a1" };
		names.Sort(ConfigUtils.NaturalSortCompare);
		Assert.Equal(new[] { "a1", "a12345678901234567890" }, names);
	}
}
