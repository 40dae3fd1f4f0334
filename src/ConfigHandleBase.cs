/*
 * Abstract base for typed config handles, holding the live Root and a separate BakedRoot. It
 * raises events for config changes and bake checks, and a static event for asset reimports. The
 * one-argument constructor creates a fresh BakedRoot.
 */
using System;
using raksha;



public abstract class ConfigHandleBase
{
	public abstract string Name { get; }
	public abstract string Version { get; }
	public abstract string Checksum { get; }
	public abstract string PreferredVariant { get; }
	public abstract bool HasData { get; }
	public RakshaRoot Root;
	public readonly RakshaRoot BakedRoot;
	
	
	public ConfigHandleBase(RakshaRoot root) : this(root, new RakshaRoot())
	{
	}

	public ConfigHandleBase(RakshaRoot root, RakshaRoot bakedRoot)
	{
		this.Root = root;
		this.BakedRoot = bakedRoot;
	}
	
	public event Action ConfigChanged;
	protected void AnnounceConfigChanged()
	{
		if (this.ConfigChanged != null)
		{
			this.ConfigChanged();
		}
	}
	
	public event Action CheckBake;
	protected void AnnounceCheckBake()
	{
		if (this.CheckBake != null)
			this.CheckBake();
	}
	
	/// <summary>
	/// Static, so subscribers hear reimport requests from every handle.
	/// </summary>
	public static event Action<string> OnReimportAsset;
	protected static void TriggerReimportAsset(string assetPath)
	{
		if (OnReimportAsset != null) 
		{
			OnReimportAsset(assetPath);
		}
	}

	public abstract void Save(byte[] bytes);
	public abstract void Set(byte[] bytes);
	public abstract byte[] DataBytes();

}
