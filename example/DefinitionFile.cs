/*
 * Shows a definition file round trip: MeterDefinition declares the columns, and Run saves two
 * entries to a file in the temp folder, appends two hand-written lines, prints the file, then
 * loads it back and prints each entry read and each error reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigImport;
using ConfigImport.Attributes;
using ZENMETIX.Toolbox.Config;

namespace Example
{
    [ConfigFileName("example.MeterDefinitions.dat")]
    public class MeterDefinition : ConfigBase
    {
        [ConfigCsv(0)]
        [ConfigValueTransform(ConfigValueTransformAttribute.ConfigValueTransform.FirstUpElseDown, ConfigValueTransformAttribute.ConfigValueTransform.ToLower)]
        public string Name { get; set; }

        /// <summary>
        /// 60 is the value a new entry starts with, so it remains wherever reading does not set the
        /// property.
        /// </summary>
        [ConfigCsv(1)]
        [ConfigCondition(ConfigConditionAttribute.ConfigMethod.Read, ConfigConditionAttribute.ConfigConditonMethod.HasData)]
        public int PollingIntervalInSec { get; set; } = 60;

        [ConfigCsv(2)]
        public int? Address { get; set; }

        public override string ToString()
        {
            // A null Address prints as "none"; State and Comment come from ConfigBase.
            return $"{Name}, every {PollingIntervalInSec} s, address {Address?.ToString() ?? "none"}, {State}, comment '{Comment}'";
        }
    }

    public static class DefinitionFile
    {
        public static void Run()
        {
            Console.WriteLine("== Definition file");
            ConfigFileNameAttribute.IsConfigFile(typeof(MeterDefinition), out var fileName);
            var path = Path.Combine(Path.GetTempPath(), fileName.FileName);
            // The previous file goes to the same path with ".old" appended, and columns are
            // separated by ';'.
            var file = new ConfigReaderWriterCsv(path, path + ".old", ";");
            file.Save(new List<MeterDefinition>
            {
                new MeterDefinition { Name = "Main FEED", PollingIntervalInSec = 15, Address = 3 },
                new MeterDefinition { Name = "spare", State = ConfigState.Disabled, Comment = "not wired" }
            }, null, false);
            // These lines bypass Save: "pump;;" leaves the interval and the address empty, and
            // "fan;often;2" puts text where the int interval belongs.
            File.AppendAllLines(path, new[] { "pump;;", "fan;often;2" });
            Console.WriteLine($"{path}:");
            Console.Write(File.ReadAllText(path));

            var read = new List<MeterDefinition>();
            file.LoadOnlyValid(read);
            Console.WriteLine("read back:");
            read.ForEach(entry => Console.WriteLine("  " + entry));
            // Only the TimeStamp section of each error's comment is printed.
            file.Errors.ForEach(error => Console.WriteLine("error: " + error.Comment[ConfigError.CommentSection.TimeStamp]));
        }
    }
}
