using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;
using Common;

namespace InGame.Utils
{
  internal static class TextUtils
  {
    /// <summary>
    /// Identity function.
    /// </summary>
    public static string Identity(string s) { return s; }

    /// <summary>
    /// Remove the given chars from a string.
    /// </summary>
    public static string RemoveChars(this string s, params char[] chars)
    {
      // The output buffer is sized to the input length, since removing chars can only shorten it;
      // j counts the kept chars.
      var n = s.Length;
      var keptChars = new char[n];
      var j = 0;
      for (var i = 0; i < n; ++i)
      {
        var c = s[i];
        if (!chars.Contains(c))
          keptChars[j++] = c;
      }
      return new String(keptChars, 0, j);
    }

    /// <summary>
    /// Parse an enum flags value. For each separate word in source, we first apply
    /// transformTokens. Then we compare the result to the list of names of the enum.
    /// Then we "or" the or of all the values corresponding to the names we find, and
    /// return that.
    /// </summary>
    public static int ParseFlags<T>(
      string                   source,
      char[]                   separators,
      Func<string,string>      transformTokens) where T : struct, IConvertible
    {
      // All whitespace is stripped from each token after splitting, so "A | B" and "A|B" parse
      // the same, and a space separator still splits "A B".
      // Unknown names are always logged on this path, because ignoreMisses is passed as false.
      return ParseFlags<T>(source.Split(separators).Select(s => s.RemoveChars(' ', '\n', '\r', '\t')), transformTokens, false);
    }

    /// <summary>
    /// Parse an enum flags value, applying the function Identity to each token.
    /// </summary>
    public static int ParseFlags<T>(
      IEnumerable<String> source,
      bool ignoreMisses = false) where T : struct, IConvertible
    {
      return ParseFlags<T>(source, Identity, ignoreMisses);
    }

    /// <summary>
    /// Parse an enum flags value.
    /// </summary>
    public static int ParseFlags<T>(
      IEnumerable<String> source,
      Func<string,string> transformTokens,
      bool ignoreMisses = false) where T : struct, IConvertible
    {
      var type = typeof(T);

      // The generic constraint cannot require an enum, so the check is made at run time.
      if (!type.IsEnum)
        throw new ArgumentException("ParseFlags expected an enumerated type, got " + typeof(T) + ".");

      var flags = 0;
      // GetValues and GetNames list the members in the same order, so index i from names picks the
      // matching value.
      var values = Enum.GetValues(type);
      var names = Enum.GetNames(type).ToList();

      // Empty tokens, such as those from "A,,B" or a trailing separator, are skipped rather than
      // reported as unknown.
      foreach (var s in source.Where(s => !String.IsNullOrEmpty(s)))
      {
        var name = transformTokens(s);
        var i = names.IndexOf(name);
        if (i < 0)
        {
          if (!ignoreMisses)
            Common.Logger.LogWarning(string.Format("Unknown enum flag {1} (from {0})", s, name));
        }
        else
          flags |= (int)values.GetValue(i);
      }
      // Returns 0 when no token matches or the source is empty.
      return flags;
    }

    /// <summary>
    /// Parse an enum flags value.
    /// </summary>
    public static int ParseFlags<T>(IEnumerable<String> source) where T : struct, IConvertible
    {
      return ParseFlags<T>(source, Identity);
    }

    /// <summary>
    /// Parse an enum flags value. For each separate word in source, we first apply
    /// transformTokens. Then we compare the result to the list of names of the enum.
    /// Then we "or" the or of all the values corresponding to the names we find, and
    /// return that.
    /// </summary>
    public static int ParseFlags<T>(
      string              source,
      Func<string,string> transformTokens) where T : struct, IConvertible
    {
      return ParseFlags<T>(source, new[] {',','|',';',' '}, transformTokens);
    }

    /// <summary>
    /// Parse an enum flags value. For each separate word in source, we apply
    /// the function Identity before parsing.
    /// </summary>
    public static int ParseFlags<T>(
      string   source,
      char[]   separators) where T : struct, IConvertible
    {
      return ParseFlags<T>(source, separators, Identity);
    }

    /// <summary>
    /// Parse an enum flags value. For each separate word in source, we apply
    /// the function Identity before parsing.
    /// </summary>
    public static int ParseFlags<T>(
      string   source) where T : struct, IConvertible
    {
      return ParseFlags<T>(source, new[] {',','|',';',' '}, Identity);
    }

    #region Format

    /// <summary>
    /// Format a list into a string, using conversion into strings.
    /// </summary>
    public static string Format<T>(this IEnumerable<T> list, string open="{", string close="}", string separator=", ")
    {
      // A null element makes t.ToString() throw.
      return FormatConvert(list, t => t.ToString(), open, close, separator);
    }

    /// <summary>
    /// Format a list into a string, using the given conversion function.
    /// </summary>
    public static string FormatConvert<T>(this IEnumerable<T> list, Func<T,string> f, string open="{", string close="}", string separator=", ")
    {
      var s = open;
      // The first element is written without a separator so that none appears before it; an empty
      // list gives just open + close, e.g. "{}".
      if (list.Any())
      {
        s += f(list.First());
        foreach (var v in list.Skip(1))
          s += separator + f(v);
      }
      s += close;
      return s;
    }

    #endregion

    #region ScanFormat

    /// <summary>
    /// Format scanner, with conversion from strings.
    /// </summary>
    public static Dictionary<int, string> ScanFormat (string template, string str)
    {
      var indexes = new List<int>();
      // Placeholder numbers are recorded in order of appearance, so "{1}-{0}" gives indexes [1, 0]
      // and group k maps back to indexes[k-1].
      for (var match = Regex.Match(template, @"\{[0-9]+\}"); match.Success; match = match.NextMatch())
        indexes.Add(Int32.Parse(match.Value.Substring(1, match.Value.Length-2)));
      // Regex metacharacters in the literal text are escaped so they match themselves; braces and
      // brackets are not in this set.
      template = Regex.Replace (template, @"[\\\^\$\.\|\?\*\+\(\)]", m => "\\" + m.Value);

      // Each placeholder becomes a lazy group, and the anchors force the whole string to match,
      // e.g. "{0}-{1}" on "a-b" gives {0:"a", 1:"b"}.
      var escapedTemplate = "^" + Regex.Replace (template, @"\{[0-9]+\}", "(.*?)") + "$";
      var regex = new Regex (escapedTemplate);
      var matches = regex.Match (str);
      var dict = new Dictionary<int,string> ();
      // A failed match still reports one group per placeholder, each with an empty value, so the
      // result then maps every index to "".
      for (var i = 1; i < matches.Groups.Count; i++)
        dict[indexes[i-1]] = matches.Groups[i].Value;
      return dict;
    }

    #endregion

    #region FormatDictionary

    /// <summary>
    /// Format the dictionary.
    /// </summary>
    /// <param name="dictionary">Dictionary.</param>
    /// <typeparam name="K">The 1st type parameter.</typeparam>
    /// <typeparam name="V">The 2nd type parameter.</typeparam>
    public static string FormatDictionary<K,V>(Dictionary<K,V> dictionary)
    {
      var text = "{";
      foreach (KeyValuePair<K,V> pair in dictionary)
        text += string.Format("({0}: {1}) ", pair.Key, pair.Value);

      // TrimEnd drops the space left after the last pair, e.g. "{(a: 1) (b: 2)}"; an empty
      // dictionary gives "{}".
      return text.TrimEnd() + "}";
    }

    /// <summary>
    /// Format a dictionary with key & value conversion functions.
    /// </summary>
    public static string FormatDictionary<K,V>(Dictionary<K,V> dictionary, Func<K,string> fk, Func<V,string> fv)
    {
      var text = "{";
      foreach (KeyValuePair<K,V> pair in dictionary)
        text += string.Format("({0}: {1}) ", fk(pair.Key), fv(pair.Value));

      return text.TrimEnd() + "}";
    }

    #endregion

    /// <summary>
    /// For a string set the first char in uppercase.
    /// </summary>
    /// <param name="src">Source.</param>
    public static string FirstCaps(string src)
    {
      if (!string.IsNullOrEmpty(src))
      {
      	char[] a = src.ToCharArray();
      	a[0] = char.ToUpperInvariant(a[0]);
      	return new string(a);
      }
      return src;
    }

    /// <summary>
    /// Parse an (string) enum value into an int.
    /// </summary>
    public static int ParseEnum<T>(string source, bool ignoreMiss = true) where T : struct, IConvertible
    {
      // Only the whole string is matched as one name, and by default an unknown name gives 0
      // without a warning.
      return ParseFlags<T>(source.AsSingleElement(), Identity, ignoreMiss);
    }
  }
}
