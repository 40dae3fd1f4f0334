// Stand-in for the Unity engine, which can't be had outside it: only the members that src/ calls.
// Here the caller plays the engine's part, so Application's values are settable.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get; set; }
		public static string dataPath { get; set; } = Path.GetFullPath("Assets");
		public static string persistentDataPath { get; set; } = Path.GetFullPath("Persistent");
		public static string version { get; set; } = "1.0";
	}

	public class Object
	{
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
	}

	public static class Resources
	{
		/// <summary>
		/// Loads the bytes of <c>Resources/path.bytes</c> under the data path, or null when there is no such file.
		/// </summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(Application.dataPath, "Resources/" + path + ".bytes");
			return File.Exists(file) ? new TextAsset { bytes = File.ReadAllBytes(file) } : null;
		}
	}

	public abstract class PropertyAttribute : System.Attribute
	{
	}
}
