/*
 * Runs a console demonstration against a host object: it calls ItemHelper to create items for two
 * meters from the Meter class, subscribes to Meter2's items by the Signals enum, writes and reads
 * values, sends log messages through log4net and the Toolbox logger, prints every item the host
 * holds, and finally runs the definition file demonstration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Config;
using valteVik.Items;
using valteVik.Logging;
using ZENMETIX.Toolbox.IO.Logging;
using zenmetixXIO.PlugKit.Nodes;
using zenmetixXIO.PlugKit.Nodes.Requests;
using zenmetixXIO.PlugKit.Plugin;

namespace Example
{
    public class Meter
    {
        /// <summary>
        /// Power alone is declared read-write and historical; Alarm and Serial use the attribute's
        /// remaining defaults.
        /// </summary>
        [ServerItemInfo("Power", "Active power", "W", accessRights: ItemAccess.ReadWrite, historical: true)]
        public double Power { get; set; }

        [ServerItemInfo("Alarm", "Alarm active")]
        public bool? Alarm { get; set; }

        [ServerItemInfo("Serial", "Serial number")]
        public string Serial { get; set; }
    }

    public enum Signals { Power, Alarm, Spare }

    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("== Items on the stand-in host");
            var host = new StandInHost();
            var meterItems = new Dictionary<string, IItemFacade>();
            // Only Meter1's facades are collected, into meterItems, whose "Power" and "Alarm"
            // entries the later writes and fault check look up.
            ItemHelper.CreateItemFromClass(host, "Plant", "Meter1", typeof(Meter), null, null, null, meterItems, new Dictionary<string, IItemHost>());
            // Meter2 is created with Serial named in the ignore list and no dictionaries, so its
            // items are reached again only through their paths, as the subscription below does.
            ItemHelper.CreateItemFromClassWithIgnore(host, "Plant", "Meter2", typeof(Meter), true, null, null, null, null, new List<string> { "Serial" });
            ItemHelper.SetItemFromObject(new Meter { Power = 1500.5, Alarm = false, Serial = "SN-0042" }, meterItems);

            var subscribed = new Dictionary<string, IItemFacade>();
            // Maps enum member names to item paths; Signals.Spare has no entry.
            var itemIds = new Dictionary<string, string> { { "Power", @"Plant\Meter2\Power" }, { "Alarm", @"Plant\Meter2\Alarm" } };
            var failed = ItemHelper.SubscribeItemsFromEnum(host, typeof(Signals),
                item => Console.WriteLine($"observer: {((StandInItem)item).Path} is now {item.GetValue()}"), itemIds, subscribed, null, false);
            Console.WriteLine($"subscribed: {string.Join(", ", subscribed.Keys)}; failed: {string.Join(", ", failed)}");

            // Writes the same 1500.5 that SetItemFromObject has just written and prints what
            // SetValueOnChange returns for it.
            Console.WriteLine($"unchanged write of Meter1 Power: {meterItems["Power"].SetValueOnChange(new UpdateRequest(1500.5, ItemChangeReason.Plugin), typeof(double))}");
            subscribed["Power"].SetValueOnChange(new UpdateRequest(230.0, ItemChangeReason.Plugin), typeof(double));
            Console.WriteLine($"valid value of Meter2 Power: {subscribed["Power"].GetValidValue(TimeSpan.FromMinutes(1))}");
            // Meter1's Alarm was written as false, while Meter2's Alarm was only subscribed and
            // never written.
            Console.WriteLine($"fault state of Meter1 Alarm: {meterItems.GetFaultState("Alarm")}, of Meter2 Alarm (no value yet): {subscribed.GetFaultState("Alarm")}");

            // log4net's BasicConfigurator attaches the given appender to the root logger, so the
            // Warn below goes through HostLogger.
            BasicConfigurator.Configure(new HostLogger(host));
            LogManager.GetLogger(typeof(Program)).Warn("log4net message through HostLogger");
            new ToolboxLogProxy(host).WriteLog(new LogEntryBag { Level = LogLevel.Info, Context = LogContext.LoginCtx, Message = "Toolbox entry through ToolboxLogProxy" });

            Console.WriteLine("== What the host holds");
            foreach (var item in host.Items.Values)
            {
                var options = item.Options;
                Console.WriteLine($"{item.Path}: {item.GetValue() ?? "-"} ({item.Quality}), {options.Datatype.Name}, {options.AccessRights}, " +
                                  $"persistent {options.Persistent}, historize {options.Historize}, unit '{options.Unit}'");
            }

            DefinitionFile.Run();
        }
    }
}
