/*
 * Hashes a string into 128 lowercase hex characters with SHA-512. Also builds random strings whose
 * characters are picked from a given set using bytes from a cryptographic random generator; the
 * numeric and alphanumeric helpers pass fixed sets to the general builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

class Cryptography
{
	public static String sha512(String password)
	{
		SHA512Managed sha512 = new SHA512Managed();

		String hash = String.Empty;
		// Each of the 64 hash bytes becomes two hex digits.
		byte[] hashResult = sha512.ComputeHash( Encoding.ASCII.GetBytes(password), 0, Encoding.ASCII.GetByteCount(password));
		foreach (byte x in hashResult)
			hash += String.Format("{0:x2}", x);

		return hash;
	}

	public static string GetRandomNumericString(int length)
	{
		return GetRandomString( length, "0123456789");
	}

	public static string GetRandomAlphanumericString(int length)
	{
		return GetRandomString( length, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789");
	}


	public static string GetRandomString(int length, IEnumerable<char> characterSet)
	{
		if (length < 0)
		    throw new ArgumentException("length must not be negative", "length");
		// Each output character consumes 8 random bytes, so this bound keeps length * 8 within
		// int.
		if (length > int.MaxValue / 8) // 268,435,455
		    throw new ArgumentException("length is too big", "length");

		if (characterSet == null)
		    throw new ArgumentNullException("characterSet");

		// Duplicates are removed so that a repeated character is not picked more often.
		var characterArray = characterSet.Distinct().ToArray();
		if (characterArray.Length == 0)
		        throw new ArgumentException("characterSet must not be empty", "characterSet");

		var bytes = new byte[length * 8];
		new RNGCryptoServiceProvider().GetBytes(bytes);
		var result = new char[length];

		for (int i = 0; i < length; i++)
		{
		    ulong value = BitConverter.ToUInt64(bytes, i * 8);
		    // Example: with the ten digits, a value of 1234567 gives index 7 and the character
		    // '7'.
		    result[i] = characterArray[value % (uint) characterArray.Length];
		}

		return new string(result);
	}
}
