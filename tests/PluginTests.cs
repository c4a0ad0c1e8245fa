/*
 * Tests the plugin definition, option persistence, bounding-box hit testing, RCP command texts,
 * tracker-state posting, the logger and the view-item toolbar. The constructor points the options
 * plugin's static properties folder at a fresh temporary folder. It also registers a receiver that
 * records every camera command message. Dispose unregisters that receiver and deletes the folder.
 * Option values live in static properties shared across instances, so tests that check a reload
 * first overwrite those statics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using FenmeFen.Background;
using FenmeFen.Client;
using FenmeFen.Logger;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Xunit;

namespace FenmeFen.Tests
{
    /// <summary>
    /// Each test gets an empty properties folder and hears what is posted to cameras.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own unique folder and
        /// no saved option leaks between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "FenmeFen.Tests." + Guid.NewGuid());
        /// <summary>
        /// Holds each posted message's Data in order. A message sent to any destination other than
        /// _camera gets the prefix "elsewhere ", so an exact list assertion also proves nothing
        /// went to another camera.
        /// </summary>
        private readonly List<string> _posted = new List<string>();
        private readonly object _receiver;
        private readonly FQID _camera = new FQID { Kind = Kind.Camera, ObjectId = Guid.NewGuid() };

        public PluginTests()
        {
            // Must be set before any options instance is created, because instances load and save
            // their properties under this folder.
            OptionsDialogPlugin.PropertiesFolder = _folder;
            // Only messages with the id "Control.CameraCommandGet" reach this handler, and it
            // returns no reply.
            _receiver = EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                _posted.Add((destination == _camera ? "" : "elsewhere ") + message.Data);
                return null;
            }, new MessageIdFilter("Control.CameraCommandGet"));
        }

        public void Dispose()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_receiver);
            EnvironmentManager.Instance.UnRegisterReceiver(null);
            // The folder exists only if some test saved properties, so deletion is skipped
            // otherwise.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Suppressing finalization keeps these instances from running a finalizer during the
        /// collection test. That leaves the instance built in SaveAndCloseAnOptionsPage as the one
        /// being checked.
        /// </summary>
        private static BIT_OptionsDialogPlugin NewOptions()
        {
            var options = new BIT_OptionsDialogPlugin();
            GC.SuppressFinalize(options);
            return options;
        }

        [Fact]
        public void DefinitionOutsideTheSmartClientRegistersOnlyTheOptionsPage()
        {
            // Outside the Smart Client, the definition is expected to register no background or
            // toolbar plugins.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            var definition = new BCA_Definition();

            definition.Init();

            Assert.Empty(definition.BackgroundPlugins);
            Assert.IsType<BIT_OptionsDialogPlugin>(Assert.Single(definition.OptionsDialogPlugins));
            Assert.Empty(definition.ViewItemToolbarPlugins);
            Assert.Equal("Ixdalin MIP Plugins", definition.Name);
            Assert.Equal("1.0.11.2139", definition.VersionString);
            Assert.Equal(new Size(16, 16), definition.Icon.Size);
            Assert.Equal(SolreNia.IxdalinCommons.IxdalinTopNode, definition.SharedNodeId);

            // After Close the options plugin list is expected to be empty again.
            definition.Close();

            Assert.Empty(definition.OptionsDialogPlugins);
        }

        [Fact]
        public void OptionsWithNothingStoredGiveTheDefaults()
        {
            var options = NewOptions();

            // With an empty folder, the static values and the generated page must both come out as
            // the built-in defaults.
            Assert.True(BIT_OptionsDialogPlugin.EnablePlugin);
            Assert.Equal("Wheat", BIT_OptionsDialogPlugin.ColorRegularObject);
            Assert.Equal("CornflowerBlue", BIT_OptionsDialogPlugin.ColorOutOfBounds);
            var page = (BIT_OptionsUserControl)options.GenerateUserControl();
            Assert.True(page.EnablePlugin);
            Assert.Equal("Red", page.ColorAlarmObject);
            Assert.Equal("Green", page.ColorObjectTrajectory);
        }

        [Fact]
        public void ChangeSavedOnTheOptionsPageLoadsInANewInstance()
        {
            var options = NewOptions();
            var page = (BIT_OptionsUserControl)options.GenerateUserControl();
            page.EnablePlugin = false;
            page.ColorAlarmObject = "#102030";
            options.SaveChanges();
            options.Close();
            // The statics are reset here so the following asserts can pass only if the new
            // instance reloads the saved values from the folder.
            BIT_OptionsDialogPlugin.EnablePlugin = true;
            BIT_OptionsDialogPlugin.ColorAlarmObject = null;

            var reloaded = NewOptions();

            Assert.False(BIT_OptionsDialogPlugin.EnablePlugin);
            Assert.Equal("#102030", BIT_OptionsDialogPlugin.ColorAlarmObject);
            // A setting that was never changed on the page keeps its default after the reload.
            Assert.Equal("Wheat", BIT_OptionsDialogPlugin.ColorRegularObject);
            var reloadedPage = (BIT_OptionsUserControl)reloaded.GenerateUserControl();
            Assert.False(reloadedPage.EnablePlugin);
            Assert.Equal("#102030", reloadedPage.ColorAlarmObject);
        }

        [Fact]
        public void ClosedOptionsPageLeavesLaterSettingsAloneWhenCollected()
        {
            // Kept in a non-inlined method so no local in this test keeps that instance reachable,
            // letting GC.Collect finalize it.
            SaveAndCloseAnOptionsPage();
            var options = NewOptions();
            // Stores "False" directly under the key the enabled flag is saved under, overriding
            // the True saved by the closed page.
            options.SetProperty("FenmeFen.propEnabled", "False");
            options.SaveProperties(true);

            // Forcing a collection runs any finalizer of the closed page. If that finalizer
            // rewrote its old settings, the reload would read True instead of False.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            NewOptions();

            Assert.False(BIT_OptionsDialogPlugin.EnablePlugin);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveAndCloseAnOptionsPage()
        {
            var options = new BIT_OptionsDialogPlugin();
            options.GenerateUserControl();
            options.SaveChanges();
            options.Close();
        }

        [Fact]
        public void UnreadableEnabledTextMeansEnabled()
        {
            var options = NewOptions();
            options.SetProperty("FenmeFen.propEnabled", "maybe");
            options.SaveProperties(true);
            // Set to false so a true result can only come from loading the stored text.
            BIT_OptionsDialogPlugin.EnablePlugin = false;

            NewOptions();

            Assert.True(BIT_OptionsDialogPlugin.EnablePlugin);
        }

        [Fact]
        public void BoundingBoxIsHitRelativeToTheImageAndReplacedById()
        {
            // With a 640x480 paint size, the box spans pixels 64..128 by 48..96, which is 0.1..0.2
            // in both axes. Point (96,72) maps to its middle at 0.15, and (128,96) maps to its far
            // corner at 0.2.
            var viewer = new ImageViewerAddOn { PaintSize = new Size(640, 480) };
            var boxes = new BoundingBox();
            boxes.insert(new Box { _object_id = 26, _x1 = 64, _x2 = 128, _y1 = 48, _y2 = 96 }, viewer);
            Tuple<double, double> inside = viewer.ConvertUserControlToRelativeImagePosition(new Point(96, 72));
            Tuple<double, double> corner = viewer.ConvertUserControlToRelativeImagePosition(new Point(128, 96));

            Assert.Equal(26, boxes.query_with_point(inside.Item1, inside.Item2)?._object_id);
            // A hit on the corner shows the box edges count as inside. (0.3,0.15) lies at x=192
            // pixels, beyond 128, so it misses.
            Assert.Equal(26, boxes.query_with_point(corner.Item1, corner.Item2)?._object_id);
            Assert.Null(boxes.query_with_point(0.3, 0.15));

            // Inserting the same object id again replaces the old box rather than adding a second
            // one. The old middle point then misses, while (0.75,0.75), at pixel (480,360), hits
            // the new box.
            boxes.insert(new Box { _object_id = 26, _x1 = 320, _x2 = 640, _y1 = 240, _y2 = 480 }, viewer);

            Assert.Null(boxes.query_with_point(inside.Item1, inside.Item2));
            Assert.Equal(26, boxes.query_with_point(0.75, 0.75)?._object_id);
            boxes.Clear();
            Assert.Null(boxes.query_with_point(0.75, 0.75));
        }

        [Fact]
        public void RcpCommandTexts()
        {
            var commands = new RcpCommand();

            // A command text is its name, then a space, then the argument. An empty or absent
            // argument gives the bare name.
            Assert.Equal("OBJECT 0x1A", commands.GetRcpCommand("OBJECT").getCmd("0x1A"));
            Assert.Equal("CLICK", commands.GetRcpCommand("CLICK").getCmd(""));
            Assert.Equal("AUTO", commands.GetRcpCommand("AUTO").getCmd());
            Assert.Equal("OFF", commands.GetRcpCommand("OFF").Name);
        }

        [Fact]
        public void TrackerStatesArePostedToTheCamera()
        {
            BIT_Background.setTrackerStateBasedOnFQID(iTrackerState.CLICK, _camera);
            BIT_Background.setTrackerStateBasedOnFQID(iTrackerState.AUTO, _camera);
            BIT_Background.setTrackerStateBasedOnFQID(iTrackerState.OFF, _camera);
            // NOT_INITIALIZED and a null camera are expected to post nothing, so only three texts
            // appear, none prefixed "elsewhere ".
            BIT_Background.setTrackerStateBasedOnFQID(iTrackerState.NOT_INITIALIZED, _camera);
            BIT_Background.setTrackerStateBasedOnFQID(iTrackerState.AUTO, null);

            Assert.Equal(new[] { "CLICK", "AUTO", "OFF" }, _posted);
        }

        [Fact]
        public void LoggerAppendsLinesUntilFlushed()
        {
            BIT_Logger.filePath = Path.Combine(Path.GetTempPath(), "FenmeFen.Tests." + Guid.NewGuid() + ".log");
            // Flushing first leaves the fresh file holding only the lines this test logs. Each Log
            // call then adds one line, and a later flush empties the file.
            BIT_Logger.flush();
            BIT_Logger.Log("first");
            BIT_Logger.Log("second");

            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(BIT_Logger.filePath));
            BIT_Logger.flush();
            Assert.Equal("", File.ReadAllText(BIT_Logger.filePath));
            File.Delete(BIT_Logger.filePath);
        }

        [Fact]
        public void ToolbarOfAnEnabledCameraSwitchesItsTracker()
        {
            var other = new FQID { Kind = Kind.Camera, ObjectId = Guid.NewGuid() };
            var viewItem = new Item(new FQID { ObjectId = Guid.NewGuid() }, "view");
            // The toolbar takes its camera from the view item's CameraId property, so it reacts
            // only to toolbar messages for _camera.
            viewItem.Properties["CameraId"] = _camera.ObjectId.ToString();
            var toolbar = new BIT_ViewItemToolbarPlugin().GenerateViewItemToolbarPluginInstance();
            toolbar.Init(viewItem, null);

            // A toolbar message for another camera must leave the toolbar disabled. Only the
            // message naming its own camera enables it.
            EnvironmentManager.Instance.SendMessage(new Message("BIT.ToolBar", new BCA_Definition.ToolBarMessageData { isEnabled = true, CameraFQID = other }));
            Assert.False(toolbar.Enabled);
            EnvironmentManager.Instance.SendMessage(new Message("BIT.ToolBar", new BCA_Definition.ToolBarMessageData { isEnabled = true, CameraFQID = _camera }));
            Assert.True(toolbar.Enabled);

            // Each activation switches the tracker: the first posts AUTO and the second CLICK,
            // both sent to the view item's camera.
            toolbar.Activate();
            toolbar.Activate();
            toolbar.Close();

            Assert.Equal(new[] { "AUTO", "CLICK" }, _posted);
            Assert.NotNull(toolbar.Icon);
        }
    }
}
