/*
 * Fills in install paths in configuration files: it reads three folder paths from "/Key=value"
 * arguments, then replaces the placeholders [TargetDir], [AppDataFolder] and [PersonalFolder] in
 * matching files under each of those folders. Main rebuilds the argument list, GetArg picks out
 * each value, RewriteConfigFiles walks a folder tree and picks an encoding by extension, and
 * RewriteFile rewrites each file in place. The encoding provider must be registered before any
 * Shift JIS lookup. The exit code is 0 on success and 1 on any exception, and files already
 * rewritten stay changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class ConfigUpdaterEntry
{
    public static int Main(string[] args)
    {
        // .NET has no Shift JIS until the code-pages provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        try
        {
            // The shell may split a quoted path at its spaces, so the arguments are rejoined and
            // split again with quote handling. An argument with whitespace but no quote arrived
            // whole with its quotes stripped, so it is quoted again to survive the split.
            string rawArgs = string.Join(" ", args.Select(arg => arg.Contains('"') || !arg.Any(char.IsWhiteSpace) ? arg : "\"" + arg + "\""));
            string[] pairs = SplitArgs(rawArgs);

            string targetDir = GetArg(pairs, "TargetDir");
            string appDataFolder = GetArg(pairs, "AppDataFolder");
            string personalFolder = GetArg(pairs, "PersonalFolder");

            // Each folder is scanned with the same three values; a folder nested inside another is
            // visited twice, but the second pass finds no placeholders left unless a substituted
            // path itself contains one.
            RewriteConfigFiles(targetDir, targetDir, appDataFolder, personalFolder);
            RewriteConfigFiles(appDataFolder, targetDir, appDataFolder, personalFolder);
            RewriteConfigFiles(personalFolder, targetDir, appDataFolder, personalFolder);

            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    /// <summary>
    /// Quote marks only toggle whitespace splitting and are dropped, so `/TargetDir="C:\My App"
    /// /X=1` gives "/TargetDir=C:\My App" and "/X=1"; an empty pair "" adds nothing.
    /// </summary>
    private static string[] SplitArgs(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return Array.Empty<string>();
        }

        List<string> results = new List<string>();
        StringBuilder current = new StringBuilder();
        bool inQuotes = false;

        foreach (char c in input)
        {
            if (c == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }

            if (char.IsWhiteSpace(c) && !inQuotes)
            {
                if (current.Length > 0)
                {
                    results.Add(current.ToString());
                    current.Clear();
                }
            }
            else
            {
                current.Append(c);
            }
        }

        if (current.Length > 0)
        {
            results.Add(current.ToString());
        }

        return results.ToArray();
    }

    private static string GetArg(string[] args, string key)
    {
        // Matching ignores case, and with duplicate keys the first one wins.
        string prefix = "/" + key + "=";

        foreach (string arg in args)
        {
            if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // Skips the prefix, so "/TargetDir=C:\App" gives "C:\App". A missing key gives "",
                // which later replaces placeholders with nothing.
                return arg.Substring(prefix.Length).Trim('"');
            }
        }

        return "";
    }

    private static void RewriteConfigFiles(string folder, string targetDir, string appData, string personal)
    {
        // A missing argument gives an empty folder, which is skipped here rather than scanning the
        // working directory.
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            return;
        }

        foreach (string filePath in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories))
        {
            // Lowercasing lets ".INI" match too; any other extension is left untouched.
            string ext = Path.GetExtension(filePath).ToLower();

            if (ext == ".dso")
            {
                // Written back as UTF-8 without a byte-order mark.
                RewriteFile(filePath, new UTF8Encoding(false), targetDir, appData, personal);
            }
            else if (ext == ".ini" || ext == ".env" || ext == ".tcp")
            {
                RewriteFile(filePath, Encoding.GetEncoding("shift_jis"), targetDir, appData, personal);
            }
        }
    }

    private static void RewriteFile(string filePath, Encoding encoding, string targetDir, string appData, string personal)
    {
        // The whole file is read into memory, and the replacements are exact and case-sensitive.
        string text = File.ReadAllText(filePath, encoding);

        text = text.Replace("[TargetDir]", targetDir);
        text = text.Replace("[AppDataFolder]", appData);
        text = text.Replace("[PersonalFolder]", personal);

        // 末尾改行は触らない。内容の置換だけ行う。
        File.WriteAllText(filePath, text, encoding);
    }
}
