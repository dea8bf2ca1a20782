// Stand-in for the Toolbox's definition-file reader (the maker's library), written from its callers: each line of a
// separated file is one entry, one column per ConfigCsv index, then the entry's State and Comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ConfigImport;
using ConfigImport.Attributes;

namespace ZENMETIX.Toolbox.Config
{
    public class ConfigError
    {
        public enum CommentSection { TimeStamp }

        public Dictionary<CommentSection, string> Comment { get; } = new Dictionary<CommentSection, string>();
    }

    public class ConfigReaderWriterCsv
    {
        private readonly string mPath__;
        private readonly string mBackupPath__;
        private readonly string mSeparator__;

        public ConfigReaderWriterCsv(string path, string backupPath, string separator)
        {
            mPath__ = path;
            mBackupPath__ = backupPath;
            mSeparator__ = separator;
        }

        public List<ConfigError> Errors { get; } = new List<ConfigError>();

        /// <summary>
        /// Adds an entry for each line that fits; a line that does not becomes an error naming it.
        /// Blank lines and lines starting with '#' are skipped.
        /// </summary>
        public void LoadOnlyValid<T>(List<T> entries) where T : IConfigBase, new()
        {
            Errors.Clear();
            if (!File.Exists(mPath__))
            {
                return;
            }
            var columns = Columns(typeof(T));
            var lineNumber = 0;
            foreach (var line in File.ReadAllLines(mPath__))
            {
                lineNumber++;
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                try
                {
                    entries.Add(Read<T>(line.Split(new[] { mSeparator__ }, columns.Length + 2, StringSplitOptions.None), columns));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                {
                    var error = new ConfigError();
                    error.Comment[ConfigError.CommentSection.TimeStamp] = $"{DateTime.Now:s} {Path.GetFileName(mPath__)} line {lineNumber}: {line} ({ex.Message})";
                    Errors.Add(error);
                }
            }
        }

        /// <summary>
        /// Writes the entries, the previous file kept at the backup path when one is given. A header, when given, is
        /// written first as a '#' line; append adds the entries to the end of the file.
        /// </summary>
        public void Save<T>(List<T> entries, string header, bool append) where T : IConfigBase
        {
            if (mBackupPath__ != null && File.Exists(mPath__))
            {
                File.Copy(mPath__, mBackupPath__, true);
            }
            var columns = Columns(typeof(T));
            var lines = entries.Select(entry => string.Join(mSeparator__, Write(entry, columns)));
            if (header != null)
            {
                lines = new[] { "#" + header }.Concat(lines);
            }
            if (append)
            {
                File.AppendAllLines(mPath__, lines);
            }
            else
            {
                File.WriteAllLines(mPath__, lines);
            }
        }

        /// <summary>
        /// The members in column order; a column with no member stays null and is written empty.
        /// </summary>
        private static PropertyInfo[] Columns(Type type)
        {
            var members = type.GetProperties().Where(p => p.GetCustomAttribute<ConfigCsvAttribute>(true) != null).ToList();
            var columns = new PropertyInfo[members.Count == 0 ? 0 : members.Max(p => p.GetCustomAttribute<ConfigCsvAttribute>(true).Index) + 1];
            members.ForEach(p => columns[p.GetCustomAttribute<ConfigCsvAttribute>(true).Index] = p);
            return columns;
        }

        private static bool Passes(PropertyInfo member, ConfigConditionAttribute.ConfigMethod method, object value)
        {
            return member.GetCustomAttributes<ConfigConditionAttribute>(true).Where(c => c.Method == method).All(c => c.Evaluate(value));
        }

        private static T Read<T>(string[] fields, PropertyInfo[] columns) where T : IConfigBase, new()
        {
            if (fields.Length < columns.Length)
            {
                throw new FormatException($"{columns.Length} columns expected, {fields.Length} found");
            }
            var entry = new T();
            for (var i = 0; i < columns.Length; i++)
            {
                var member = columns[i];
                if (member == null || !Passes(member, ConfigConditionAttribute.ConfigMethod.Read, fields[i]))
                {
                    continue;
                }
                object value = fields[i];
                var transform = member.GetCustomAttribute<ConfigValueTransformAttribute>(true);
                if (transform != null)
                {
                    value = transform.ReadTransform(value);
                }
                member.SetValue(entry, ToType(value, member.PropertyType));
            }
            if (fields.Length > columns.Length)
            {
                entry.State = (ConfigState)Enum.Parse(typeof(ConfigState), fields[columns.Length]);
            }
            if (fields.Length > columns.Length + 1)
            {
                entry.Comment = fields[columns.Length + 1];
            }
            return entry;
        }

        private static object ToType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target != type && value as string == "")
            {
                return null;
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<string> Write(IConfigBase entry, PropertyInfo[] columns)
        {
            foreach (var member in columns)
            {
                var value = member?.GetValue(entry);
                if (member == null || !Passes(member, ConfigConditionAttribute.ConfigMethod.Write, value))
                {
                    yield return "";
                    continue;
                }
                var transform = member.GetCustomAttribute<ConfigValueTransformAttribute>(true);
                if (transform != null)
                {
                    value = transform.WriteTransform(value);
                }
                yield return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            yield return entry.State.ToString();
            yield return entry.Comment;
        }
    }
}
