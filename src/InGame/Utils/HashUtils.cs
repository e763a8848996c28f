using System.Security.Cryptography;
using System.Text;

namespace InGame.Utils
{
	/// <summary>
	/// MD5 of a text's UTF-8 bytes as 32 lowercase hex digits (banned ids, content checksums).
	/// </summary>
	public static class HashUtils
	{
		public static string getMd5Hash(this string input)
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(input)))
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}
}
