using System;
using System.Security.Cryptography;


public class ChecksumCalculator
{
	/// <summary>
	/// Calculate the MD5 checksum hash for a data stream.
	/// </summary>
	/// <param name="dataBytes">The data bytes to calculate.</param>
	/// <returns>MD5 checksum as a string.</returns>
	public static string Calc(byte[] dataBytes)
	{
		byte[] hash;
		using (var md5 = MD5.Create())
		{
			hash = md5.ComputeHash(dataBytes);
		}
		var checksumStr = BitConverter.ToString(hash);
		// Hex pairs are joined and lowercased, so an MD5 always yields 32 lowercase hex
		// characters.
		checksumStr = checksumStr.Replace("-", String.Empty).ToLower();
		return checksumStr;
	}
}
