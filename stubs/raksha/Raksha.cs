// Stand-in for the maker's config runtime, which can't be had here; parsing hands on to protobuf-net.
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace raksha
{
	/// <summary>
	/// Base of every config database. Each database keeps its version as one of its own protobuf
	/// members, as protobuf-net carries no base-class member into a subclass that the base doesn't name.
	/// </summary>
	public abstract class RakshaDatabase
	{
		public abstract string GetVersion();
		public abstract void SetVersion(string version);

		public void RegisterToRoot(RakshaRoot root, bool replace)
		{
			root.Register(this, replace);
		}
	}

	public class RakshaRoot
	{
		readonly Dictionary<Type, RakshaDatabase> _databases = new Dictionary<Type, RakshaDatabase>();

		/// <summary>
		/// Keeps the database under its type; one already there is replaced only when replace is true.
		/// </summary>
		public void Register(RakshaDatabase database, bool replace)
		{
			if (replace || !_databases.ContainsKey(database.GetType()))
			{
				_databases[database.GetType()] = database;
			}
		}
	}

	public static class ProtoInput
	{
		/// <summary>
		/// Parses protobuf bytes into a new TO; corrupt bytes throw.
		/// </summary>
		public static TO FromBytes<TO>(byte[] bytes, RakshaRoot root) where TO : RakshaDatabase
		{
			using (var stream = new MemoryStream(bytes))
			{
				return Serializer.Deserialize<TO>(stream);
			}
		}
	}
}
