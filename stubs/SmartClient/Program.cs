// Stand-in for the Smart Client, the host program that loads the plug-in: it sets the environment,
// creates and starts BCA_Definition, plays a camera view fed with the packet files named on the
// command line, shows the options pages and closes everything again.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FenmeFen;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Live;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Metadata;

namespace SmartClient
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            EnvironmentType environment = args.Length > 0 ? (EnvironmentType)Enum.Parse(typeof(EnvironmentType), args[0]) : EnvironmentType.SmartClient;
            EnvironmentManager.Instance.EnvironmentType = environment;
            Console.WriteLine("environment: " + environment);

            var definition = new BCA_Definition();
            try
            {
                definition.Init();
            }
            catch (Exception e)
            {
                Console.WriteLine("Init failed: " + e.GetBaseException().Message);
                return 1;
            }
            Console.WriteLine($"plug-in: {definition.Name}, {definition.Manufacturer}, version {definition.VersionString}");
            foreach (BackgroundPlugin part in definition.BackgroundPlugins)
                Console.WriteLine("background plug-in: " + part.Name);
            foreach (OptionsDialogPlugin part in definition.OptionsDialogPlugins)
                Console.WriteLine("options page: " + part.Name);
            foreach (ViewItemToolbarPlugin part in definition.ViewItemToolbarPlugins)
                Console.WriteLine("view item toolbar: " + part.Name);

            if (environment == EnvironmentType.SmartClient)
                PlayCameraView(definition, args);

            foreach (OptionsDialogPlugin options in definition.OptionsDialogPlugins)
                ShowOptionsPage(options);

            foreach (BackgroundPlugin part in definition.BackgroundPlugins)
                part.Close();
            foreach (OptionsDialogPlugin part in definition.OptionsDialogPlugins)
                part.Close();
            foreach (ViewItemToolbarPlugin part in definition.ViewItemToolbarPlugins)
                part.Close();
            definition.Close();
            return 0;
        }

        private static void PlayCameraView(BCA_Definition definition, string[] args)
        {
            // The client's main window: the plug-in draws only while a form is open.
            var mainWindow = new Form { Text = "Smart Client" };
            mainWindow.Show();

            foreach (BackgroundPlugin part in definition.BackgroundPlugins)
                part.Init();

            var camera = new Item(new FQID { Kind = Kind.Camera, ObjectId = Guid.NewGuid() }, "Camera 1");
            var metadata = new Item(new FQID { Kind = Kind.Metadata, ObjectId = Guid.NewGuid() }, "Camera 1 metadata");
            camera.GetRelated().Add(metadata);
            Configuration.Instance.AddItem(camera);
            Configuration.Instance.AddItem(metadata);

            EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                Console.WriteLine("  posted to camera: " + message.Data);
                return null;
            }, new MessageIdFilter("Control.CameraCommandGet"));

            ClientControl.Instance.Theme.ThemeType = ThemeType.Dark;
            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.SmartClient.ThemeChangedIndication));
            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication, "Live"));

            var viewer = new ImageViewerAddOn { CameraFQID = camera.FQID, ImageViewerType = ImageViewerType.CameraViewItem, PaintSize = new Size(640, 480) };
            ClientControl.Instance.OnNewImageViewerControl(viewer);
            viewer.OnStartLive();
            Step("camera view opened", viewer);

            // The client gives the view item its toolbar buttons when it shows the view.
            var viewItem = new Item(new FQID { ObjectId = Guid.NewGuid() }, "Camera view");
            viewItem.Properties["CameraId"] = camera.FQID.ObjectId.ToString();
            var toolbars = new List<ViewItemToolbarPluginInstance>();
            foreach (ViewItemToolbarPlugin part in definition.ViewItemToolbarPlugins)
            {
                part.Init();
                ViewItemToolbarPluginInstance toolbar = part.GenerateViewItemToolbarPluginInstance();
                toolbar.Init(viewItem, new Item(new FQID { ObjectId = Guid.NewGuid() }, "Window"));
                toolbars.Add(toolbar);
            }

            DateTime first = DateTime.Now;
            for (int i = 1; i < args.Length; i++)
            {
                // Here each packet file is wrapped as base64 inside a MetadataStream element,
                // stored for playback at one-second steps from the first time and pushed live at
                // once, with no server; the real Smart Client takes metadata from the recording
                // server and has no such packet-file arguments.
                string xml = "<MetadataStream><OriginalData>" + Convert.ToBase64String(File.ReadAllBytes(args[i])) + "</OriginalData></MetadataStream>";
                var content = new MetadataContent(xml);
                MetadataPlaybackSource.Record(metadata, first.AddSeconds(i - 1), content);
                MetadataLiveSource.Push(metadata, content);
                Step("live packet " + args[i], viewer);
            }

            viewer.OnMouseRightClick(new Point(320, 240));
            Step("right-click on the view's centre", viewer);

            foreach (ViewItemToolbarPluginInstance toolbar in toolbars)
            {
                Console.WriteLine($"toolbar button \"{toolbar.Title}\" enabled: {toolbar.Enabled}");
                toolbar.Activate();
                Step("toolbar button clicked", viewer);
                toolbar.Close();
            }

            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication, "Playback"));
            viewer.OnRecordedImageReceived(first);
            Step("recorded image at the first packet's time", viewer);
            viewer.OnClose();
            mainWindow.Close();
        }

        private static void Step(string step, ImageViewerAddOn viewer)
        {
            Console.WriteLine($"{step}: the view's overlay holds {viewer.ShapeCount} shapes");
        }

        private static void ShowOptionsPage(OptionsDialogPlugin options)
        {
            var page = options.GenerateUserControl();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, page.Height + 12) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(100, page.Height + 12) };
            using (var dialog = new Form { Text = options.Name, AcceptButton = ok, CancelButton = cancel, ClientSize = new Size(Math.Max(page.Width, 200), page.Height + 48) })
            {
                dialog.Controls.AddRange(new Control[] { page, ok, cancel });
                DialogResult result = dialog.ShowDialog();
                Console.WriteLine("options page " + options.Name + ": " + result);
                if (result == DialogResult.OK)
                {
                    options.SaveChanges();
                    options.Close();
                }
            }
        }
    }
}
