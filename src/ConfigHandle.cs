/*
 * Loads one typed config database, trying in order a cache file under the persistent data path,
 * the baked resource, and finally a new empty instance. Reading Data triggers that load on first
 * use or after Reload, and Set then registers the result into Root and raises ConfigChanged.
 * Checksum is the MD5 of the last cache bytes read, saved or set; when there are none, it is the
 * MD5 of the baked bytes. In the editor, baked loading first raises CheckBake, and Save writes
 * nothing.
 */
using System;
using System.IO;
using SpaceApe.Logger;
using UnityEngine;
using raksha;

public class ConfigHandle<TO> : ConfigHandleBase where TO : RakshaDatabase
{
	public string FakeVersionForServer = null;
	string _cachedChecksum;
	string _bakedChecksum;
	
	
	
	public ConfigHandle(RakshaRoot root, RakshaRoot bakedRoot) : base(root, bakedRoot)
	{
	}

	public override string Checksum
	{
		// Stays null until some cache or baked bytes have been read; any cache checksum wins over
		// the baked one.
		get { return _cachedChecksum ?? _bakedChecksum;  }
	}
	
	public override string Name 
	{ 
		get 
		{
			return typeof(TO).Name;
		} 
	}
	protected TO _data;
	public virtual TO Data {
		get {
			// Runs Load and Set, so this first read also fires ConfigChanged.
			if(_data == null) {					
				Set(Load());
			}
			return _data;
		}
	}
	
	public override bool HasData
	{
		// Only checks the field, so unlike Data it never starts a load.
		get { return _data != null; }
	}
	
	public virtual TO BakedConfig {
		get {
			if(_bakedConfig == null)
			{
				// The result is kept until UnloadBaked or DeleteBaked clears it.
				_bakedConfig = LoadBaked();
			} 
			return _bakedConfig;
		}
	}

	public override string Version
	{
		// Reads Data, so asking for the version can load the whole config.
		get { return Data.GetVersion();  }
	}
	public override string PreferredVariant {
		get { return null; }
	}
	public virtual void SetVersion(TO configTo, string str)
	{
		configTo.SetVersion(str);
	}

	#region IO  
	protected TO _bakedConfig;
	
	public override void Save(byte[] bytes)
	{
		// we don't save in editor, only data loaded from static resources.
		if(!Application.isEditor)
		{ 
			// SaveToFile sets the checksum to null before trying, so a failed write clears the
			// cache checksum and Checksum falls back to the baked one.
			SaveToFile(bytes, GetCachePath(), out _cachedChecksum);
		}
	}
	
	public void DeleteCached ()
	{
		try {
			string cachePath = GetCachePath();
			if (File.Exists (cachePath)) {
				File.Delete (cachePath);		
			}
		} catch (Exception ex) {
			// Failures are only logged, never thrown.
			Logger.WarnCh (RakshaConsts.LOG_CH, "DeleteCache error: " + ex);
		}
		
	}

	public void Reload()
	{
		// Leaves the checksums and the baked copy alone; the next Data read runs Load again.
		_data = default(TO);
	}

	public virtual void Set(TO config)
	{
		_data = config;
		// A null config clears the data without registering or announcing, so the next Data read
		// reloads.
		if(config != null)
		{
			config.RegisterToRoot(Root, true);
			AnnounceConfigChanged();
		}			
	}
	
	protected TO LoadCache()
	{
		// A missing or empty file gives null data and also overwrites any earlier cache checksum
		// with null.
		return LoadFromFile(GetCachePath(), Root, out _cachedChecksum);
	}

	protected TO LoadBaked()
	{
		TO data = null;
		try
		{
			if (Application.isEditor)
			{
				AnnounceCheckBake();
			}
			var bytes = LoadBakedBytes();
			if (bytes != null)
			{
				data = ProtoInput.FromBytes<TO>(bytes, BakedRoot);
				_bakedChecksum = ChecksumCalculator.Calc(bytes);
				BakedRoot.Register(data, true);
			}
		}
		catch (Exception ex)
		{
			Logger.Warn (RakshaConsts.LOG_CH, ex);
		}
		// A missing resource or a failed parse gives an empty instance, so this method never
		// returns null.
		if (data == null)
			data = Activator.CreateInstance<TO>();
		data.RegisterToRoot(BakedRoot, true);
		return data;
	}
	public virtual string GetBakedResourcePath()
	{
		return Name;
	}
	
	public string GetBakedProjectPath()
	{
		// For example, resource path "ItemsDb" gives "Assets/Resources/ItemsDb.bytes", relative to
		// the project folder, whereas GetBakedFilePath gives an absolute path.
		return "Assets/Resources/" + GetBakedResourcePath() + ".bytes";
	}
	public virtual string GetBakedFilePath()
	{
		return Path.Combine (Application.dataPath, "Resources/" + GetBakedResourcePath () + ".bytes");
	}
	public void UnloadBaked()
	{
		_bakedConfig = null;
	}

	public void DeleteBaked() {
		UnloadBaked();
		string path = GetBakedFilePath();
		if (File.Exists (path)) {
			File.Delete (path);
		}
	}
	
	public virtual bool PrepToForBaking(TO to, bool strip)
	{
		// For example, app version "1.2" gives "baked-1.2"; strip is unused here.
		SetVersion(to, "baked-" + Application.version);
		return true;
	}
	
	public bool SaveToFile(byte[] bytes, string path, out string checksum)
	{
		var success = false;
		checksum = null;
		// A null or empty path, or null bytes, returns false without touching the disk; an empty
		// array is still written.
		if(!string.IsNullOrEmpty(path) && bytes != null)
		{
			try
			{
				// Create directory if needed
				if (!Directory.Exists (Path.GetDirectoryName(path))) {
					Directory.CreateDirectory (Path.GetDirectoryName(path));
				}
				File.WriteAllBytes(path, bytes);
				checksum = ChecksumCalculator.Calc(bytes);
				success = true;
			} catch (Exception ex) {
				Logger.WarnCh (RakshaConsts.LOG_CH, "Error saving to " + path + "\n" + ex);
				
			}
		}
		return success;
	}

	
	private byte[] LoadBakedBytes()
	{
		// Resources.Load takes the path without the ".bytes" extension.
		TextAsset asset = Resources.Load(GetBakedResourcePath()) as TextAsset;
		return asset != null ? asset.bytes : null;
	}
	
	private byte[] LoadFromFile(string filename)
	{
		if(string.IsNullOrEmpty(filename))
		{
			return null;
		}
		if(!File.Exists(filename))
		{
			return null;
		}
		return File.ReadAllBytes(filename);
	}

	public TO LoadFromFile(string filename, RakshaRoot root, out string checksum)
	{
		checksum = null;
		TO data = default(TO);
		try {
			var bytes = LoadFromFile(filename);
			// An empty file is treated the same as a missing one.
			if(bytes != null && bytes.Length > 0)
			{
				data = ProtoInput.FromBytes<TO>(bytes, root);
				checksum = ChecksumCalculator.Calc(bytes);
			}
		} catch ( Exception ex) {
			Logger.WarnCh (RakshaConsts.LOG_CH, ex);
		}
		return data;
	}

	public override byte[] DataBytes()
	{
		// try cache bytes first, then fall back to baked bytes.
		var bytes = LoadFromFile(GetCachePath());
		// A missing or zero-length cache falls back to the baked resource.
		if(bytes == null || bytes.Length == 0)
			bytes = LoadBakedBytes();
		return bytes;
	}

	public override void Set(byte[] bytes)
	{
		var config = ProtoInput.FromBytes<TO>(bytes, Root);
		// Set is called after the checksum is updated, so ConfigChanged listeners already see the
		// new Checksum.
		_cachedChecksum = ChecksumCalculator.Calc(bytes);
		Set (config);
	}


	#endregion
	
	
	// NOTE -crc makes no sense here in case it has update section, it may be part of update result
	protected virtual bool IsCacheExpired()
	{
		// Returning true makes Load delete the cache file and go straight to the baked config.
		return false;
	}
	
	/// <summary>
	/// Loads (and sets data) from CACHE, BAKED, or CONFIG version (could be local baked file, or downloaded file).
	/// </summary>
	/// <returns>the To of the data loaded</returns>
	public virtual TO Load() 
	{
		TO to = null;
		string logStr = Name;
		if(IsCacheExpired())
		{
			Logger.DebugCh(RakshaConsts.LOG_CH, Name + ": CacheExpired, gonna try delete...");
			DeleteCached();
			logStr += " -expired";
		}
		else
		{
			to = LoadCache();
		}
		
		bool didLoad = to != null;
		if (!didLoad) {
			var baked = BakedConfig; // note BakedConfig has a lazy-loading property
			if(baked != null)
			{
				to = baked;
				didLoad = true;
				logStr += " -baked";
			}
		}
		else {
			logStr += " -cached";
		}
		if(!didLoad)
		{
			to = Activator.CreateInstance<TO>();
			Logger.WarnCh(RakshaConsts.LOG_CH, "Failed to load " + logStr + " using empty data. load type: ");
		}
		else
		{
			logStr += " v" + to.GetVersion();
			// Includes the stack trace to show which caller triggered the load.
			Logger.DebugCh(RakshaConsts.LOG_CH, "Loaded " + logStr + "\n" + Environment.StackTrace);
		}
		return to;
	}

	public virtual string GetCachePath()
	{
		// For example, persistent path "/data" and Name "ItemsDb" give "/data/ItemsDb.bytes".
		return Application.persistentDataPath + "/" + Name + ".bytes";
	}

	public string VersionForServer
	{
		get
		{
			string version;
			// The fake version only applies in the editor; in a player this always reads Version,
			// which can load Data.
			if(Application.isEditor)
				version = FakeVersionForServer != null ? FakeVersionForServer : Version;
			else
				version = Version;
			return version;
		}
	}


	#region InGame missing keys
	public event Action<string, string, object> OnInGameMissingData;

	public void HandleInGameMissingData(string table, string key, object value)
	{
		if (OnInGameMissingData != null)
		{
			OnInGameMissingData(table, key, value);
		}
	}
	#endregion
}
