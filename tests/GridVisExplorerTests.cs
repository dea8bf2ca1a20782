/*
 * Tests for the GridVis explorer. Server and datapoint definition files are saved and reloaded
 * through ConfigReaderWriterCsv in a temp directory owned by each test instance. The project,
 * device and value tree is checked for how tri-state check marks spread down and up, and Update is
 * checked for which fields it merges. PollingViewModel is checked for validating its interval and
 * then talking to its view only through IPollingView, which a recording fake stands in for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GridVisExplorer.View;
using GridVisExplorer.ViewModel;
using GridVisExplorer.ViewModel.Data;
using nxaPlugin.GridVis.Data;
using Xunit;
using ZENMETIX.Toolbox.Config;

namespace Tests
{
    public sealed class GridVisExplorerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder per instance keeps tests apart, and Dispose removes it with
        /// all its files.
        /// </summary>
        private readonly string mDirectory__ = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(mDirectory__, true);
        }

        /// <summary>
        /// Saves through one reader-writer and loads through a second, so the result reflects only
        /// the file contents. Any parse error recorded by the reader fails the calling test.
        /// </summary>
        private List<T> SaveAndLoad<T>(string fileName, List<T> entries) where T : ConfigImport.IConfigBase, new()
        {
            var path = Path.Combine(mDirectory__, fileName);
            new ConfigReaderWriterCsv(path, path + ".old", ";").Save(entries, null, false);
            var read = new List<T>();
            var reader = new ConfigReaderWriterCsv(path, null, ";");
            reader.LoadOnlyValid(read);
            Assert.Empty(reader.Errors);
            return read;
        }

        [Fact]
        public void ServerAndDatapointDefinitionFilesRoundTrip()
        {
            var servers = SaveAndLoad("xio.GridVis.ServerDefinitions.dat", new List<GridVisServer>
            {
                new GridVisServer { Name = "Plant", Url = "http://localhost:8080/" }
            });
            var datapoints = SaveAndLoad("xio.GridVis.DatapointDefinitions.dat", new List<GridVisDatapoint>
            {
                new GridVisDatapoint { ServerName = "Plant", ProjectName = "Site", DeviceId = 12, DeviceName = "Feed", Value = "U", Type = "L1",
                                       Unit = "V", PollingIntervalInSec = 30, ValueName = "Voltage", TypeName = "Phase 1" },
                new GridVisDatapoint { ServerName = "Plant", ProjectName = "Site", Value = "I", Type = "L2", PollingIntervalInSec = 60 }
            });

            Assert.Equal("Plant", servers[0].Name);
            Assert.Equal("http://localhost:8080/", servers[0].Url);
            Assert.Equal(12, datapoints[0].DeviceId);
            Assert.Equal("Phase 1", datapoints[0].TypeName);
            Assert.Equal(30, datapoints[0].PollingIntervalInSec);
            // An unset DeviceId is read back as null, not zero.
            Assert.Null(datapoints[1].DeviceId);
            Assert.Equal(60, datapoints[1].PollingIntervalInSec);
            // Unset values are written as empty fields, and State and an empty Comment close the
            // line after the datapoint columns.
            Assert.Equal("Plant;Site;;;I;L2;;60;;;Enabled;", File.ReadAllLines(Path.Combine(mDirectory__, "xio.GridVis.DatapointDefinitions.dat"))[1]);
        }

        /// <summary>
        /// Builds project "Site" with device 1 and two values, U.L1 and U.L2. Parent links are set
        /// by hand alongside each Children list.
        /// </summary>
        private static GridVisProject Tree()
        {
            var project = new GridVisProject { Name = "Site" };
            var device = new GridVisDevice { DeviceId = 1, Parent = project };
            project.Children.Add(device);
            foreach (var type in new[] { "L1", "L2" })
            {
                device.Children.Add(new GridVisValue { Value = "U", Type = type, Parent = device });
            }
            return project;
        }

        [Fact]
        public void CheckingANodeChecksAllBelowAndParentsShowMixedChildren()
        {
            var project = Tree();
            var device = project.Children[0];
            var changed = new List<string>();
            // Collects the names of every property change the device raises, to count its
            // IsChecked notifications.
            device.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Checking the project sets every descendant as well.
            project.IsChecked = true;
            Assert.True(device.Children[1].IsChecked);
            // With one child unchecked, the device and then the project show null for mixed
            // children.
            device.Children[0].IsChecked = false;
            Assert.Null(device.IsChecked);
            Assert.Null(project.IsChecked);
            // Once both children are unchecked, false rises through the device to the project.
            device.Children[1].IsChecked = false;
            Assert.False(project.IsChecked);
            // The device raises IsChecked once for each of its three states: true, then null, then
            // false.
            Assert.Equal(new[] { "IsChecked", "IsChecked", "IsChecked" }, changed);
        }

        [Fact]
        public void UpdateTakesTheNewerFieldsAndKeepsTheKey()
        {
            // Update keeps Name as the key and keeps ServerName, but takes Status and
            // NumberOfDevices from the newer object.
            var project = new GridVisProject { Name = "Site", ServerName = "Plant", Status = "old" };
            project.Update(new GridVisProject { Name = "Other", ServerName = "Else", Status = "new", NumberOfDevices = 3 });
            var device = new GridVisDevice { DeviceId = 1, DeviceName = "old" };
            // DeviceId stays 1 while the name is replaced, giving the ViewName "1: new".
            device.Update(new GridVisDevice { DeviceId = 2, DeviceName = "new" });
            var value = new GridVisValue { Value = "U", Type = "L1" };
            // Value and Type stay U and L1, and ValueName and PollingInterval are taken over. The
            // ViewName becomes "U.L1: Voltage." and Meta becomes "30 s".
            value.Update(new GridVisValue { Value = "I", Type = "L2", ValueName = "Voltage", PollingInterval = 30 });

            Assert.Equal(new[] { "Site", "Plant", "new" }, new[] { project.Key, project.ServerName, project.Status });
            Assert.Equal(3, project.NumberOfDevices);
            Assert.Equal("1: new", device.ViewName);
            Assert.Equal("U.L1: Voltage.", value.ViewName);
            Assert.Equal("30 s", value.Meta);
        }

        /// <summary>
        /// Fake view that records each call in order, so the test can check both the sequence and
        /// the arguments.
        /// </summary>
        private class PollingView : IPollingView
        {
            public readonly List<string> Calls = new List<string>();

            public void Close(bool result)
            {
                Calls.Add($"Close {result}");
            }

            public void PollingIntervalValid(bool valid)
            {
                Calls.Add($"Valid {valid}");
            }
        }

        [Fact]
        public void PollingOkClosesOnlyWithAPositiveInterval()
        {
            var view = new PollingView();
            var viewModel = new PollingViewModel(view) { PollingIntervalStr = "0" };

            // "0" is not positive, so the view is told the interval is invalid and is not closed.
            viewModel.OkCommand.Execute(null);
            viewModel.PollingIntervalStr = "30";
            // "30" reports valid first and then closes with true, and the parsed number is kept in
            // PollingInterval.
            viewModel.OkCommand.Execute(null);

            Assert.Equal(new[] { "Valid False", "Valid True", "Close True" }, view.Calls);
            Assert.Equal(30, viewModel.PollingInterval);
        }
    }
}
