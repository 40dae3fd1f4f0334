public static class RakshaConsts
{
	/// <summary>
	/// Log channel for Raksha
	/// </summary>
	public const string LOG_CH = "config";
}
