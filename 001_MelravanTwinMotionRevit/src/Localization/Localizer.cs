/*
 * Keeps the active UI strings in a static dictionary with upper-case keys, loaded from a file
 * named loc plus the language code plus .txt in the assembly directory. GetLocalizedString loads a
 * language on first use, trying the thread's UI culture and then EN, and then looks up the key.
 * SwitchLanguage parses the whole file into a new dictionary, swaps it in, records the language
 * and raises LanguageChanged. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Diagnostics2;
using Melravan.TwinMotion.Revit;
using System.Linq;

namespace Localization
{
  internal class Localizer
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetCurrentLanguage()
    {
      return Localizer.currentLanguage;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetLocalizedString(string key)
    {
      string result;
      // On the first call the culture is tried, for example "fr" becomes "FR" and loads; an
      // unsupported culture such as "it" falls back to EN. If EN also fails, currentLanguage stays
      // empty and the next call tries again.
      if (Localizer.currentLanguage == string.Empty && !Localizer.SwitchLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper()))
        Localizer.SwitchLanguage("EN");
      if (IsNullOrEmptyString(key))
      {
        result = key;
      }
      else
      {
        // Keys are stored upper-cased, so the lookup ignores the case of the key.
        if (Localizer.LocStrings.TryGetValue(key.ToUpper(), out result))
        {
          return result;
        }
        // A missing key is logged and the key itself is returned, so the UI shows the raw key.
        Logger.LogException("Missing GetLocString:" + key, null);
      }
      return key;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string[] GetSupportedLanguages()
    {
      return new string[]
      {
                "EN",
                "DE",
                "FR",
                "PT",
                "ZH",
                "KO",
                "ES",
                "JA"
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool SwitchLanguage(string language)
    {
      // An unsupported code or the language already active returns false without reloading; codes
      // must match the upper-case list exactly.
      if (Localizer.GetSupportedLanguages().Contains(language) && Localizer.currentLanguage != language)
      {
        try
        {
          Dictionary<string, string> dictionary = new Dictionary<string, string>();
          StreamReader streamReader = new StreamReader(Path.Combine(ExporterApp.AssemblyDirectory, Localizer.BuildLocFilePath("loc", language, ".txt")));
          string line;
          string[] parts;
          string value;
          while ((line = ReadNextLine(streamReader)) != null)
          {
            // Only the first '=' separates key from value: the parts after it are joined back, so
            // "A=b=c" gives key A and value "b=c". Lines without '=' are skipped.
            parts = line.Split(new char[]
            {
                            '='
            });
            if (parts != null && parts.Length > 1)
            {
              value = string.Empty;
              for (int i = 1; i < parts.Length; i++)
              {
                value += (i > 1 ? "=" : string.Empty) + parts[i];
              }
              // '#' in a value becomes a line break, so a value cannot hold a literal '#'.
              value = value.Replace("#", "\r\n");
              // If a key appears twice, the first line wins.
              if (!dictionary.ContainsKey(parts[0].ToUpper()))
              {
                dictionary.Add(parts[0].ToUpper(), value);
              }
            }
          }
          streamReader.Close();
          Localizer.LocStrings.Clear();
          Localizer.LocStrings = dictionary;
          Localizer.currentLanguage = language;
          if (Localizer.LanguageChanged != null)
          {
            InvokeAction(Localizer.LanguageChanged);
          }
          return true;
        }
        catch (Exception ex)
        {
          // A read or parse failure is logged and returns false; if it happens before the swap,
          // the previous strings and language stay in use.
          LogError("SwitchTo:" + language, ex);
        }
      }
      return false;
    }

    internal static Dictionary<string, string> LocStrings = new Dictionary<string, string>();

    /// <summary>
    /// Empty means no language has been loaded yet.
    /// </summary>
    private static string currentLanguage = string.Empty;

    internal static Action LanguageChanged;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool IsNullOrEmptyString(string value)
    {
      return string.IsNullOrEmpty(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string ConcatStrings(string first, string second)
    {
      return first + second;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string BuildLocFilePath(string prefix, string language, string extension)
    {
      return prefix + language + extension;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string ReadNextLine(StreamReader reader)
    {
      return reader.ReadLine();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void InvokeAction(Action action)
    {
      action.Invoke();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void LogError(string message, Exception exception)
    {
      Logger.LogException(message, exception);
    }
  }
}
