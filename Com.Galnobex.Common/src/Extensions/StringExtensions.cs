using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using static Com.Galnobex.Common.Pattern.GenericLogger;
using Com.Galnobex.Common.Utility;

namespace Com.Galnobex.Common.Extensions
{
    /// <summary>Provides extension methods to ease the use of <see cref="string"/></summary>
    public static class StringExtensions
    {
        /// <summary>Retrieves an environment variable properly handling any exceptions</summary>
        /// <param name="self"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static string GetEnvironmentVariableValue(this string self, string defValue = null)
        {
            // A null, empty or whitespace name skips the lookup and yields defValue; an unset
            // variable also falls back to defValue.
            if (self.HasValue())
                try { return Environment.GetEnvironmentVariable(self) ?? defValue; }
                catch (Exception ex)
                {
                    Logger.ExceptionCallerLog(ex, "Exception retrieving environment variable");
                }

            return defValue;
        }
        /// <summary>Creates the directory if it does not already exist and doesn't throw an exception</summary>
        /// <param name="s">The path to create</param>
        /// <returns><paramref name="s"/> if succesfully generated, else null</returns>
        public static string PassiveCreateDirectory(this string s)
        {
            // Returns null only when the path is blank or creation threw; an existing directory is
            // returned unchanged without a create call.
            if (!s.HasValue() || !Directory.Exists(s) && ExceptionUtilities.CatchException(() => Directory.CreateDirectory(s)) != null)
                return null;

            return s;
        }
        /// <summary>Deletes the directory and everything in it (without throwing an exception)</summary>
        /// <param name="s">An existing directory</param>
        /// <returns>The number of directories and files deleted and true if the entire directory was deleted</returns>
        public static (int, int, bool) PassiveDeleteDirectory(this string s)
        {
            (int, int, bool) Results = (0, 0, true);
            // Any exception stops the whole walk, so counts reflect only what was deleted before
            // the failure and Item3 becomes false.
            try
            {
                if (s.HasValue() && Directory.Exists(s))
                {
                    // Subdirectories are emptied first because Directory.Delete without recursion
                    // requires the directory to be empty.
                    foreach (string dir in Directory.GetDirectories(s))
                    {
                        // The child's success flag is discarded, so a failure inside a child is
                        // only visible when the later Directory.Delete on this level throws.
                        var (del, file, _) = PassiveDeleteDirectory(dir);
                        Results.Item2 += file;
                        Results.Item1 += del;
                    }
                    foreach (string file in Directory.GetFiles(s))
                    {
                        File.Delete(file);
                        Results.Item2++;
                    }
                    // Item1 counts directories and Item2 counts files; a missing or blank path
                    // returns (0, 0, true).
                    Directory.Delete(s);
                    Results.Item1++;
                }
            }
            catch (Exception ex)
            {
                Logger?.ExceptionCallerLog(ex, $"Exception while attempting to delete directory {s}");
                Results.Item3 = false;
            }
            return Results;
        }
        /// <summary>Passively deletes a file ignoring any thrown exception</summary>
        /// <param name="s"></param>
        /// <returns>The path to the deleted file or null if it doesn't exist or could not be deleted</returns>
        public static string PassiveDeleteFile(this string s)
        {
            // A missing file returns null as well, so null does not distinguish "absent" from
            // "could not delete".
            if (!s.HasValue() || !s.FileExists() || ExceptionUtilities.CatchException(() => File.Delete(s)) != null)
                return null;

            return s;
        }
        
        /// <summary>Tests a string is not null, empty or whitespace</summary>
        [MemberNotNull]
        public static bool HasValue(this string ts, bool excludeWhitespace = true) => excludeWhitespace ? !string.IsNullOrWhiteSpace(ts) : !string.IsNullOrEmpty(ts);
        /// <summary>Case sensitive or insensitive comparison of two strings safely handling null values</summary>
        /// <param name="self">The first string (null acceptable values)</param>
        /// <param name="cmpString">The second string (null acceptable values)</param>
        /// <param name="ignoreCase">True to ignore case when comparing</param>
        /// <returns><c>true</c> if <paramref name="self"/> is equal to <paramref name="cmpString"/>, else <c>false</c></returns>
        public static bool SafeCompare(this string self, string cmpString, bool ignoreCase = false)
        {
            // Null equals null, and null never equals a non-null string.
            if (self != null)   // Lets get the happy path out of the way:
                return cmpString != null && string.Compare(self, cmpString, ignoreCase) == 0; // if both are not null, then do a string compare (could return if its less or greater, but we just need a boolean)
            return cmpString == null;   // if self is null then we need to make sure cmpString is as well (returns true) else (returns false)
        }
        /// <summary>Combined two strings into a <see cref="Path"/></summary>
        /// <param name="self">A valid path</param>
        /// <param name="path">An addition <see cref="Path"/> if <paramref name="self"/> represents a directory</param>
        /// <returns>The <see cref="Path.Combine(string?, string?)"/> of the two values (if both not <c>null</c>) or the proper value if one is <c>null</c></returns>
        public static string SafeCombinePath(this string self, string path)
        {
            // A blank second part leaves self as is; a null self stays null even when path has a
            // value.
            if (self != null && path.HasValue())
                return Path.Combine(self, path);
            return self;
        }
        /// <summary>Safely sets the extension of a path</summary>
        /// <param name="self">The path </param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string SafeSetExtension(this string self, string ext) => self.HasValue() && ext.HasValue() ? Path.ChangeExtension(self, ext) : null;
        /// <summary>Looking towards root (which is in the direction of "..") for a directory</summary>
        /// <param name="path">The start path</param>
        /// <param name="findDir">The directory to search for going towards the root</param>
        /// <returns>The path to the directory or null, if we encountered permissions issues (etc...)</returns>
        public static string FindDirTowardsRoot(this string path, string findDir)
        {
            // The search starts in the parent of path, so a match directly inside the start path
            // is never found.
            if (path.HasValue() && findDir.HasValue())      // if we have a path, and a directory to find
                do
                {
                    // Fails on the first pass when the start path is not a directory; after that,
                    // path is always a parent returned by the file system.
                    if (Directory.Exists(path))             // If the path is an actual valid directory (needed on the first pass because it may not be valid)
                        try
                        {
                            DirectoryInfo parent = Directory.GetParent(path);       // Get the information about the parent, and if it has a value
                            // Reaching the root ends the search with null.
                            if (parent == null)
                                return null;                 // Parent is null, there is no more recursion

                            path = parent.FullName;         // get the full name of the parent and stick it back into path (allows us to drill up)

                            // The code below gets an array of the directories in path, and then runs FirstOrDefault finding the first where the last component of it's path is a SafeCompare with the directory to find
                            string found;
                            // The name comparison ignores case, e.g. "Bin" matches a search for
                            // "bin".
                            if ((found = Directory.GetDirectories(path).FirstOrDefault(s => Path.GetFileName(s).SafeCompare(findDir, true))).HasValue())
                                return found;                // this means that the last call found the directory --> so return it!!
                        }
                        catch (Exception)
                        {
                            // Any error (such as access denied while listing) ends the search
                            // rather than skipping that level.
                            return null;                // A permissions, or something caused us to just give in --> lots of things caused the exception
                        }
                else
                    break;
                } while (true);
            return null;                                    // if we exitted the while loop, then I must have had a break statement and ---> must have never find the directory
        }
        /// <summary>Returns the list of files in a directory matching any of the extensions (or all of them if none are provided)</summary>
        /// <param name="path"></param>
        /// <param name="extList"></param>
        /// <returns></returns>
        public static string[] GetFiles(this string path, params string[] extList)
        {
            if (path.HasValue() && path.DirectoryExists())
            {
                // With no extensions every file in the directory is returned; subdirectories are
                // not searched.
                bool hasList = extList.Length != 0;
                string[] res = Directory.GetFiles(path);
                // Extensions must include the dot as Path.GetExtension returns it, e.g. ".txt".
                return hasList ? res.Where(s => s.HasExtension(extList)).ToArray() : res;
            }
            return Array.Empty<string>();
        }
        /// <summary>
        /// Matches the first run of digits with an optional leading minus, e.g. "v-12b" gives
        /// "-12".
        /// </summary>
        private static readonly Regex SimpleIntegerRegex = new("-?[0-9]+");
        /// <summary>
        /// Digits only, so "v-12b" gives "12" when the sign is ignored.
        /// </summary>
        private static readonly Regex SimpleNumberRegex = new("[0-9]+");

        /// <summary>
        /// Counts brace placeholders such as "{0}" or "{1:N2}"; the text is not checked against
        /// string.Format rules.
        /// </summary>
        private static readonly Regex NeedsFormatRegex = new(@"[{]\d+(:[^{}]*)?[}]", RegexOptions.None);

        /// <summary>Tests if a file has one of the passed extensions (ignoring case)</summary>
        /// <param name="path"></param>
        /// <param name="exts"></param>
        /// <returns></returns>
        public static bool HasExtension(this string path, params string[] exts)
        {
            if (!path.HasValue())
                return false;
            string pExt = Path.GetExtension(path);
            // Case-insensitive, e.g. "A.TXT" matches ".txt"; a path with no extension only matches
            // an empty extension entry.
            return Array.Exists(exts, s => pExt.SafeCompare(s, true));
        }
        /// <summary>Tests is the path represents a string that has a file with this name</summary>
        /// <param name="path"></param>
        /// <returns>True if there is an existing file matching this</returns>
        public static bool FileExists(this string path) => path.HasValue() && File.Exists(path);
        /// <summary>Tests is the path represents a string that has a directory with this name</summary>
        /// <param name="path"></param>
        /// <returns>True if there is an existing directory matching this</returns>
        public static bool DirectoryExists(this string path) => path.HasValue() && Directory.Exists(path);
        /// <summary>Get the filename from a path</summary>
        /// <param name="path"></param>
        /// <param name="withExtension">True to include the extension</param>
        /// <returns>The filename from this path</returns>
        public static string FileFromPath(this string path, bool withExtension = true) =>
            path.HasValue() ? withExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path) : null;
        /// <summary>Updates a file path with a different extension</summary>
        /// <param name="path"></param>
        /// <param name="ext"></param>
        /// <returns>The updated file path</returns>
        public static string ChangeExtension(this string path, string ext) => !path.HasValue() ? path : Path.ChangeExtension(path, ext);
        /// <summary>Gets the directory of path</summary>
        /// <param name="path"></param>
        /// <returns>The directory path from the file</returns>
        public static string DirectoryFromPath(this string path) => path.HasValue() ? Path.GetDirectoryName(path) : null;
        /// <summary>Get's the last file write time for a file without throwing an exception</summary>
        /// <param name="path"></param>
        /// <returns>The datetime or null if it could not be determined</returns>
        public static DateTime? LastFileWriteTime(this string path)
        {
            try
            {
                // A missing file gives null, as File.GetLastWriteTime would give a fixed default time.
                return path.FileExists() ? File.GetLastWriteTime(path) : null;
            }
            catch (Exception ex)
            {
                Logger.ExceptionCallerLog(ex, "Exception trying to get last write time for file");
                return null;
            }
        }
        /// <summary>Checks whether a file is newer than another file</summary>
        /// <param name="path">This path to test against the passed path</param>
        /// <param name="cmpPath">The path that we are comparing against</param>
        /// <returns>False if this file is not newer, true if this file is newer, or null if either write time can't be determined</returns>
        public static bool? IsFileNewerThan(this string path, string cmpPath)
        {
            DateTime? fileLastWriteTime = path.LastFileWriteTime(), cmpLastWriteTime = cmpPath.LastFileWriteTime();
            if (fileLastWriteTime == null || cmpLastWriteTime == null)
                return null;

            // Equal times count as not newer.
            return fileLastWriteTime > cmpLastWriteTime;
        }
        /// <summary>From a string we are looking for an integer (positive ohly left to right) which is matched by will optionally ignore the sign before the integer</summary>
        /// <param name="ts"></param>
        /// <param name="ignoreSign"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static int ExtractInteger(this string ts, bool ignoreSign = false, int defValue = 0)
        {
            if (ts.HasValue())
                return (ignoreSign ? SimpleNumberRegex : SimpleIntegerRegex).Match(ts).Value.GetInteger(defValue);
            return defValue;
        }
        /// <summary>Attempts to parse an integer from a string</summary>
        /// <param name="ts">The string to parse</param>
        /// <param name="defValue">The default value</param>
        /// <returns>The parsed value of the string (or the <paramref name="defValue"/> if it cannot parse the string to an integer)</returns>
        public static int GetInteger(this string ts, int defValue = 0) => ts.HasValue() && int.TryParse(ts, out int res) ? res : defValue;

        /// <summary>Attempts to join strings together and catch the exception if formatting fails</summary>
        /// <param name="vals">The values to join</param>
        /// <param name="separator">The separator between values</param>
        /// <param name="preprocessor">A function to apply to the string before adding (for an escaping of sorts)</param>
        /// <returns>The join of the strings handling any escaping and catching any exceptions</returns>
        public static string SafeJoin(this IEnumerable<string> vals, string separator, Func<string, string> preprocessor = null)
        {
            if (vals == null)
                return string.Empty;
            // The preprocessor is applied lazily during the join, once per value.
            if (preprocessor != null)
                vals = vals.Select(preprocessor);
            return string.Join(separator ?? string.Empty, vals);
        }
        /// <summary>Attempts to format a string and report if any exception errors</summary>
        /// <param name="self"></param>
        /// <param name="prms"></param>
        /// <returns>The formatted string on success, string.Empty, and reports on an exception</returns>
        public static string SafeFormat(this string self, params object[] prms)
        {
            // A blank format string gives string.Empty without formatting; a placeholder index
            // beyond prms throws and is logged.
            try { return self.HasValue() ? string.Format(self, prms) : string.Empty; }
            catch (Exception ex)
            {
                Logger.ExceptionCallerLog(ex, "Exception formatting string");
            }
            return string.Empty;
        }
        /// <summary>Tests if a <see cref="self"/> contains values that need formatting</summary>
        /// <param name="self"></param>
        /// <returns>The count of values in the string that need formatting</returns>
        public static int NeedsFormatting(this string self) =>
            !self.HasValue() ? 0 : NeedsFormatRegex.Matches(self).Count;
        /// <summary>If the string is longer than len, it returns only <paramref name="len"/> characters and possibly adds the ellipsis</summary>
        /// <param name="self"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string SafeLeft(this string self, int len, bool addEllipsisIfClipped = false) =>
            self.HasValue() ? self.Length <= len ? self : addEllipsisIfClipped ? self[..len] + "..." : self[..len] : string.Empty;
        /// <summary>Attempts to send a string as formatted text to the clipboard</summary>
        /// <param name="self">The string to send to the clipboard</param>
        /// <returns></returns>
        public static bool SendToClipboard(this string self)
        {
            // Blank strings leave the clipboard untouched and return false.
            if (self.HasValue())
            {
                var data = new Windows.ApplicationModel.DataTransfer.DataPackage();
                data.SetText(self);
                // The clipboard must be set from a UI thread.
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
                return true;
            }
            return false;
        }
    }
}
