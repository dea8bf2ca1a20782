/*
 * Tests for the valteVik item helpers and logging adapters, run against the in-memory StandInHost.
 * Items are created for each ServerItemInfo member of Meter under a Plant\name\short path, with
 * checks on forced flags, licence entries past maxCosts and logged failures. Further tests cover
 * writing object properties to items, subscribing by enum names, and change-only, validity and
 * fault checks on facades. The last tests map log4net events and toolbox log entries to host log
 * lines. xUnit gives each test a new instance and so a new host.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net.Core;
using valteVik.Items;
using valteVik.Logging;
using Xunit;
using zenmetixXIO.PlugKit.Nodes;
using zenmetixXIO.PlugKit.Nodes.Requests;
using zenmetixXIO.PlugKit.Plugin;
using Toolbox = ZENMETIX.Toolbox.IO.Logging;

namespace Tests
{
    public class ValteVikTests
    {
        /// <summary>
        /// The first attribute argument is the short name used as the last part of the item path.
        /// The third becomes the item's Unit.
        /// </summary>
        public class Meter
        {
            [ServerItemInfo("P", "Power", "W", historical: true)]
            public double Power { get; set; }

            /// <summary>
            /// Declared as bool?, yet its item gets the datatype bool, and a null value later
            /// resets the item.
            /// </summary>
            [ServerItemInfo("A", "Alarm", persistent: true)]
            public bool? Alarm { get; set; }

            [ServerItemInfo("S", "Serial")]
            public string Serial { get; set; }
        }

        /// <summary>
        /// Power and Alarm are given item IDs in the subscription test, while Spare has none.
        /// </summary>
        public enum Signals { Power, Alarm, Spare }

        private readonly StandInHost mHost__ = new StandInHost();

        /// <summary>
        /// Creates the three items under Plant\name and returns their facades keyed by property
        /// name.
        /// </summary>
        private Dictionary<string, IItemFacade> CreateMeter(string name, List<string> ignore = null, string salt = null, string hash = null, int? maxCosts = null)
        {
            var facades = new Dictionary<string, IItemFacade>();
            ItemHelper.CreateItemFromClassEx(mHost__, "Plant", name, typeof(Meter), null, null, null, facades, null, ignore, salt, hash, maxCosts);
            return facades;
        }

        /// <summary>
        /// Throws KeyNotFoundException if no item was created at that path.
        /// </summary>
        private StandInItem Item(string path)
        {
            return mHost__.Items[path];
        }

        [Fact]
        public void CreateItemFromClassCreatesAnItemPerAttributedMemberWithItsType()
        {
            var facades = CreateMeter("M1", new List<string> { "Serial" });

            // Serial is skipped by the ignore list, and the paths follow member declaration order.
            Assert.Equal(new[] { @"Plant\M1\P", @"Plant\M1\A" }, mHost__.Items.Keys);
            Assert.Equal(new[] { "Power", "Alarm" }, facades.Keys);
            Assert.Equal(typeof(double), Item(@"Plant\M1\P").Options.Datatype);
            Assert.Equal(typeof(bool), Item(@"Plant\M1\A").Options.Datatype);
            Assert.Equal("W", Item(@"Plant\M1\P").Options.Unit);
        }

        [Fact]
        public void ForcedFlagsOverrideTheAttributeAndNullKeepsIt()
        {
            // Two flags are forced to false and one is null. Persistent is forced off despite the
            // attribute, while Historize still follows each attribute.
            ItemHelper.CreateItemFromClass(mHost__, "Plant", "M1", typeof(Meter), false, null, false, null, null);

            var alarm = Item(@"Plant\M1\A").Options;
            var power = Item(@"Plant\M1\P").Options;
            Assert.False(alarm.Persistent);
            Assert.False(alarm.Redundant);
            Assert.True(power.Historize);
            Assert.False(alarm.Historize);
        }

        [Fact]
        public void ItemsPastMaxCostsCarryTheLicenceEntries()
        {
            // With maxCosts 2, the first two items carry no description entries and the third
            // carries the salt. Its hash entry reads "0", not the passed value.
            CreateMeter("M1", null, "salt", "hash", 2);

            Assert.Empty(Item(@"Plant\M1\P").Options.DescriptionSet);
            Assert.Empty(Item(@"Plant\M1\A").Options.DescriptionSet);
            Assert.Equal("salt", Item(@"Plant\M1\S").Options.DescriptionSet["salt"]);
            Assert.Equal("0", Item(@"Plant\M1\S").Options.DescriptionSet["hash"]);
        }

        [Fact]
        public void FailedCreationsAreCountedAndLogged()
        {
            CreateMeter("M1");
            // Power is ignored this time, and A and S already exist in the host. So both creations
            // fail, each adds one log line, and the call returns 2.
            var errors = ItemHelper.CreateItemFromClassEx(mHost__, "Plant", "M1", typeof(Meter), null, null, null, null, null, new List<string> { "Power" });

            Assert.Equal(2, errors);
            Assert.Equal(new[] { "Error [Plugin] Unable to create A for M1", "Error [Plugin] Unable to create S for M1" }, mHost__.Log);
        }

        [Fact]
        public void SetItemFromObjectWritesValuesAndResetsNullProperties()
        {
            var facades = CreateMeter("M1");
            ItemHelper.SetItemFromObject(new Meter { Power = 12.5, Alarm = true, Serial = "SN1" }, facades);
            // Alarm is null in the second object, so its item is reset to a null value with
            // NoValue quality rather than written.
            ItemHelper.SetItemFromObject(new Meter { Power = 13.5, Alarm = null, Serial = "SN1" }, facades);

            Assert.Equal(13.5, facades["Power"].GetValue());
            Assert.Equal("SN1", facades["Serial"].GetValue());
            Assert.Null(facades["Alarm"].GetValue());
            Assert.Equal(ItemQuality.NoValue, facades["Alarm"].Quality);
        }

        [Fact]
        public void SubscribeItemsFromEnumRegistersObserversAndListsFailures()
        {
            CreateMeter("M1");
            var seen = new List<object>();
            var subscribed = new Dictionary<string, IItemFacade>();
            // Alarm points to an item never created, and Spare has no entry, so both should fail
            // in different ways.
            var ids = new Dictionary<string, string> { { "Power", @"Plant\M1\P" }, { "Alarm", @"Plant\M9\A" } };

            // Failures come back as texts. Each subscribed facade is stored under its enum name
            // and tagged with that name, and the observer sees later writes.
            var failed = ItemHelper.SubscribeItemsFromEnum(mHost__, typeof(Signals), item => seen.Add(item.GetValue()), ids, subscribed, null, false);
            subscribed["Power"].SetValue(new UpdateRequest(5.0, ItemChangeReason.Plugin));

            Assert.Equal(new[] { @"Alarm: Plant\M9\A not existing", "Spare: no item ID" }, failed);
            Assert.Equal(new[] { "Power" }, subscribed.Keys);
            Assert.Equal("Power", Item(@"Plant\M1\P").Tag);
            Assert.Equal(new object[] { 5.0 }, seen);
            // With true as the last argument, the same call lists only the Alarm failure and
            // leaves out Spare's missing ID.
            Assert.Equal(new[] { @"Alarm: Plant\M9\A not existing" },
                ItemHelper.SubscribeItemsFromEnum(mHost__, typeof(Signals), item => { }, ids, null, null, true));
        }

        [Fact]
        public void SubscribeItemHandlesEmptyIdsMissingItemsAndFallbacks()
        {
            var fallback = CreateMeter("M1")["Power"];
            var subscribed = new Dictionary<string, IItemFacade>();

            // An empty ID counts as success but adds nothing, even when a fallback is given.
            Assert.True(ItemHelper.SubscribeItem(mHost__, "", item => { }, "Empty", subscribed, fallback));
            // A missing item with no fallback gives false and adds nothing.
            Assert.False(ItemHelper.SubscribeItem(mHost__, "Missing", item => { }, "Missing", subscribed, null));
            Assert.Empty(subscribed);
            // With a fallback, the missing item still succeeds, and the fallback facade itself is
            // stored under the name.
            Assert.True(ItemHelper.SubscribeItem(mHost__, "Missing", item => { }, "Missing", subscribed, fallback));
            Assert.Same(fallback, subscribed["Missing"]);
        }

        [Fact]
        public void SetValueOnChangeSkipsOnlyAnEqualValueOfGoodQuality()
        {
            var power = CreateMeter("M1")["Power"];
            var writes = 0;
            power.RegisterObserver(item => writes++);

            power.SetValueOnChange(new UpdateRequest(1.0, ItemChangeReason.Plugin), typeof(double));
            // An equal value already held with good quality is skipped, so the count stays 1.
            power.SetValueOnChange(new UpdateRequest(1.0, ItemChangeReason.Plugin), typeof(double));
            Assert.Equal(1, writes);
            // The reset notifies once, making 2, and sets NoValue, so the next equal write is not
            // skipped and makes 3.
            power.ResetValue(new ResetRequest());
            power.SetValueOnChange(new UpdateRequest(1.0, ItemChangeReason.Plugin), typeof(double));
            Assert.Equal(3, writes);
        }

        [Fact]
        public void ValidValueNeedsGoodQualityAndAFreshTimeStamp()
        {
            var facades = CreateMeter("M1");
            facades["Power"].SetValue(new UpdateRequest(2.0, ItemChangeReason.Plugin));

            // Alarm was never written, so it has no valid value.
            Assert.Null(facades["Alarm"].GetValidValue());
            Assert.Equal(2.0, facades["Power"].GetValidValue());
            Thread.Sleep(20);
            // After 20 ms, a maximum age of 5 ms makes the same good value count as stale.
            Assert.Null(facades["Power"].GetValidValue(TimeSpan.FromMilliseconds(5)));
        }

        [Fact]
        public void FaultStateSkipsMissingKeysAndFaultsOnTrueOrBadQuality()
        {
            var facades = CreateMeter("M1");
            // Alarm has no value yet, so its quality alone makes it faulted.
            Assert.True(facades.GetFaultState("Alarm"));
            facades["Alarm"].SetValue(new UpdateRequest(false, ItemChangeReason.Plugin));
            // A key missing from the dictionary is skipped rather than faulted, and a false alarm
            // with good quality is no fault.
            Assert.False(facades.GetFaultState("Alarm", "Missing"));
            facades["Alarm"].SetValue(new UpdateRequest(true, ItemChangeReason.Plugin));
            Assert.True(facades.GetFaultState("Alarm"));
        }

        /// <summary>
        /// Builds a log4net event whose declaring type is this class, with a null repository and
        /// the logger name "test".
        /// </summary>
        private static LoggingEvent Event(Level level, string message, Exception exception = null)
        {
            return new LoggingEvent(typeof(ValteVikTests), null, "test", level, message, exception);
        }

        [Fact]
        public void HostLoggerWritesLog4NetEventsAboveItsThresholdWithTheException()
        {
            // Threshold Info drops the Debug event, so only two lines reach the host log.
            var logger = new HostLogger(mHost__) { Threshold = Level.Info };
            logger.DoAppend(Event(Level.Debug, "hidden"));
            logger.DoAppend(Event(Level.Info, "shown"));
            // Fatal is written as Error, with the message, a line break and then the exception
            // text.
            logger.DoAppend(Event(Level.Fatal, "failed", new InvalidOperationException("boom")));

            Assert.Equal(2, mHost__.Log.Count);
            Assert.Equal("Information [Plugin] shown", mHost__.Log[0]);
            Assert.StartsWith("Error [Plugin] failed" + Environment.NewLine + "System.InvalidOperationException: boom", mHost__.Log[1]);
        }

        [Fact]
        public void ToolboxLogProxyMapsLevelsAndContexts()
        {
            var proxy = new ToolboxLogProxy(mHost__);
            // Debug keeps its level and gains a "DEBUG: " prefix. StreamsCtx maps to Streams and
            // LoginCtx to Security, Info becomes Information, and GeneralCtx maps to Plugin.
            proxy.WriteLog(new Toolbox.LogEntryBag { Level = Toolbox.LogLevel.Debug, Context = Toolbox.LogContext.StreamsCtx, Message = "a" });
            proxy.WriteLog(new Toolbox.LogEntryBag { Level = Toolbox.LogLevel.Info, Context = Toolbox.LogContext.LoginCtx, Message = "b" });
            proxy.WriteLog(new Toolbox.LogEntryBag { Level = Toolbox.LogLevel.Exception, Context = Toolbox.LogContext.GeneralCtx, Message = "c" });

            Assert.Equal(new[] { "Debug [Streams] DEBUG: a", "Information [Security] b", "Exception [Plugin] c" }, mHost__.Log);
        }
    }
}
