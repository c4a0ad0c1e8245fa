// Stand-in for the host's SDK (VideoOS.Platform.Client): the viewer, options, export and toolbar
// parts the plug-in uses. No WPF type is held in a field, so Mono can create every class here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Shapes;

namespace VideoOS.Platform.Client
{
    /// <summary>
    /// The real viewer draws each overlay's shapes and honours its render parameters; this stub
    /// only counts the shapes per overlay and ignores the parameters in both add and update.
    /// </summary>
    public enum ImageViewerType { CameraViewItem }

    public class ShapesOverlayRenderParameters
    {
        public bool FollowDigitalZoom { get; set; }
        public int ZOrder { get; set; }
    }

    public class PassRequestEventArgs : EventArgs { }

    public class RecordedImageReceivedEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
    }

    public delegate void PassRequestEventHandler(object sender, PassRequestEventArgs e);

    public delegate void RecordedImageReceivedHandler(object sender, RecordedImageReceivedEventArgs e);

    /// <summary>
    /// A camera view. The host raises its events; its shapes overlays are kept as shape counts.
    /// </summary>
    public class ImageViewerAddOn
    {
        private readonly Dictionary<Guid, int> _overlays = new Dictionary<Guid, int>();

        public FQID CameraFQID { get; set; }
        public ImageViewerType ImageViewerType { get; set; }
        public bool ShowMetadataOverlay { get; set; } = true;
        public Size PaintSize { get; set; }

        public event EventHandler PropertyChangedEvent;
        public event RecordedImageReceivedHandler RecordedImageReceivedEvent;
        public event EventHandler CloseEvent;
        public event PassRequestEventHandler StartLiveEvent;
        public event PassRequestEventHandler StopLiveEvent;
        public event MouseEventHandler MouseMoveEvent;
        public event MouseEventHandler MouseRightClickEvent;

        /// <summary>Shapes in all of this view's overlays.</summary>
        public int ShapeCount => _overlays.Values.Sum();

        public Tuple<double, double> ConvertUserControlToRelativeImagePosition(Point point)
        {
            return Tuple.Create((double)point.X / PaintSize.Width, (double)point.Y / PaintSize.Height);
        }

        public Guid ShapesOverlayAdd(List<Shape> shapes, ShapesOverlayRenderParameters parameters)
        {
            Guid id = Guid.NewGuid();
            _overlays[id] = shapes.Count;
            return id;
        }

        public void ShapesOverlayUpdate(Guid id, List<Shape> shapes, ShapesOverlayRenderParameters parameters = null)
        {
            if (_overlays.ContainsKey(id))
                _overlays[id] = shapes.Count;
        }

        public void ShapesOverlayRemove(Guid id) => _overlays.Remove(id);

        /// <summary>The legacy overlays are not kept.</summary>
        public void ClearOverlay(int id) { }

        public void OnPropertyChanged() => PropertyChangedEvent?.Invoke(this, EventArgs.Empty);
        public void OnRecordedImageReceived(DateTime time) => RecordedImageReceivedEvent?.Invoke(this, new RecordedImageReceivedEventArgs { DateTime = time });
        public void OnClose() => CloseEvent?.Invoke(this, EventArgs.Empty);
        public void OnStartLive() => StartLiveEvent?.Invoke(this, new PassRequestEventArgs());
        public void OnStopLive() => StopLiveEvent?.Invoke(this, new PassRequestEventArgs());
        public void OnMouseMove(Point location) => MouseMoveEvent?.Invoke(this, new MouseEventArgs(MouseButtons.None, 0, location.X, location.Y, 0));
        public void OnMouseRightClick(Point location) => MouseRightClickEvent?.Invoke(this, new MouseEventArgs(MouseButtons.Right, 1, location.X, location.Y, 0));
    }

    public class OptionsDialogUserControl : UserControl { }

    /// <summary>
    /// Properties persist per options plug-in, as key and value lines in a file named after its Id
    /// under PropertiesFolder.
    /// </summary>
    public abstract class OptionsDialogPlugin
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public static string PropertiesFolder { get; set; } =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VideoOS.Platform");

        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract OptionsDialogUserControl GenerateUserControl();
        public abstract bool SaveChanges();

        private string PropertiesFile => System.IO.Path.Combine(PropertiesFolder, Id + ".properties");

        /// <summary>
        /// userSettings is ignored here and one file serves both scopes, where the real SDK keeps a
        /// user's own properties apart from the shared ones.
        /// </summary>
        public void LoadProperties(bool userSettings)
        {
            _properties.Clear();
            if (!File.Exists(PropertiesFile))
                return;
            foreach (string line in File.ReadAllLines(PropertiesFile))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    _properties[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        public string GetProperty(string key) => _properties.TryGetValue(key, out string value) ? value : null;

        public void SetProperty(string key, string value)
        {
            if (value == null)
                _properties.Remove(key);
            else
                _properties[key] = value;
        }

        public void SaveProperties(bool userSettings)
        {
            Directory.CreateDirectory(PropertiesFolder);
            File.WriteAllLines(PropertiesFile, _properties.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public class ExportParameters { }

    public abstract class ExportManager
    {
        protected ExportManager(ExportParameters exportParameters) { }

        public abstract bool IncludePluginFilesInExport { get; }
        public abstract string LastErrorMessage { get; }
        public abstract int Progress { get; }
        public abstract void ExportStarting();
        public abstract void ExportCancelled();
        public abstract void ExportComplete();
        public abstract void ExportFailed();
    }

    public abstract class ViewItemPlugin { }

    public abstract class SidePanelPlugin { }

    public abstract class WorkSpacePlugin { }

    public abstract class ViewItemToolbarPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance();
    }

    /// <summary>
    /// One toolbar button on one view item; the host shows Title, Tooltip, Icon and Enabled.
    /// </summary>
    public abstract class ViewItemToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Image Icon { get; set; }
        public bool Enabled { get; set; }

        public abstract void Init(Item viewItemInstance, Item window);
        public abstract void Activate();
        public abstract void Close();
    }
}
