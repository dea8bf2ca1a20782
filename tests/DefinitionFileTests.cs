/*
 * Round-trip tests for CSV definition files. Entries of a ConfigBase subclass are saved with
 * ConfigReaderWriterCsv to a temp file and read back with LoadOnlyValid. The file text and the
 * loaded values are then compared to show how ConfigCsv column order, conditions and value
 * transforms act on each direction. xUnit makes a new instance per test, so each test gets its own
 * temp file, and Dispose deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigImport;
using ConfigImport.Attributes;
using Xunit;
using ZENMETIX.Toolbox.Config;
using Condition = ConfigImport.Attributes.ConfigConditionAttribute;
using Transform = ConfigImport.Attributes.ConfigValueTransformAttribute;

namespace Tests
{
    public sealed class DefinitionFileTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the empty file on disk, which is why Dispose has a file to
        /// delete.
        /// </summary>
        private readonly string mPath__ = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(mPath__);
        }

        public class Meter : ConfigBase
        {
            /// <summary>
            /// Column 0 is lowercased on write and has its first letter raised on read.
            /// </summary>
            [ConfigCsv(0)]
            [ConfigValueTransform(Transform.ConfigValueTransform.FirstUpElseDown, Transform.ConfigValueTransform.ToLower)]
            public string Name { get; set; }

            /// <summary>
            /// The HasData read condition means an empty column leaves the default of 60 in place.
            /// </summary>
            [ConfigCsv(1)]
            [ConfigCondition(Condition.ConfigMethod.Read, Condition.ConfigConditonMethod.HasData)]
            public int PollingIntervalInSec { get; set; } = 60;
        }

        [Fact]
        public void AttributedEntriesRoundTripThroughConditionsAndTransforms()
        {
            new ConfigReaderWriterCsv(mPath__, null, ";").Save(new List<Meter>
            {
                new Meter { Name = "MAIN feed", PollingIntervalInSec = 15, State = ConfigState.Disabled, Comment = "spare; unused" },
                new Meter { Name = "pump" }
            }, null, false);
            // A hand-written line with an empty second column checks the read condition, which the
            // Save call cannot produce because the interval is an int.
            File.AppendAllLines(mPath__, new[] { "fan;" });
            var read = new List<Meter>();
            new ConfigReaderWriterCsv(mPath__, null, ";").LoadOnlyValid(read);

            // The name is lowercased by the write transform, and State and Comment follow the CSV
            // columns. The comment holds the separator yet is read back whole, so it takes the
            // rest of the line.
            Assert.Equal("main feed;15;Disabled;spare; unused", File.ReadAllLines(mPath__)[0]);
            // "MAIN feed" is saved as "main feed" and read back as "Main feed", and "fan" reads as
            // "Fan".
            Assert.Equal(new[] { "Main feed", "Pump", "Fan" }, read.ConvertAll(m => m.Name));
            Assert.Equal(15, read[0].PollingIntervalInSec);
            Assert.Equal(ConfigState.Disabled, read[0].State);
            Assert.Equal("spare; unused", read[0].Comment);
            // The second entry never set State, and it comes back as Enabled.
            Assert.Equal(ConfigState.Enabled, read[1].State);
            // "fan;" has an empty column 1, so HasData fails and the default 60 stays.
            Assert.Equal(60, read[2].PollingIntervalInSec);
        }

        public static object OrDash(object value)
        {
            return value ?? "-";
        }

        public class Note : ConfigBase
        {
            /// <summary>
            /// Text has both a write NotNull condition and the OrDash transform, while Other has
            /// only the transform, so the two columns show their order.
            /// </summary>
            [ConfigCsv(0)]
            [ConfigCondition(Condition.ConfigMethod.Write, Condition.ConfigConditonMethod.NotNull)]
            [ConfigValueTransform(null, null, typeof(DefinitionFileTests), nameof(OrDash))]
            public string Text { get; set; }

            [ConfigCsv(1)]
            [ConfigValueTransform(null, null, typeof(DefinitionFileTests), nameof(OrDash))]
            public string Other { get; set; }
        }

        [Fact]
        public void AFailedWriteConditionLeavesTheColumnEmpty()
        {
            new ConfigReaderWriterCsv(mPath__, null, ";").Save(new List<Note> { new Note() }, null, false);

            // Text is null, so NotNull fails and its column stays empty even though OrDash would
            // give "-". This shows the condition sees the raw value before the transform. Other
            // becomes "-", then Enabled and an empty comment follow. TrimEnd drops the line break.
            Assert.Equal(";-;Enabled;", File.ReadAllText(mPath__).TrimEnd());
        }
    }
}
