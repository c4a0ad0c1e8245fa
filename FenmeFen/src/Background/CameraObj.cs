using ipp_dotnet__vcd_decoder;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Windows;
using System.Windows.Shapes;
using FenmeFen.Client;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Live;

namespace FenmeFen.Background
{
    enum ImageViewerAddonState
    {
        /// <summary>
        /// NOT_KNOWN is 9, so the default value 0 matches no named member and NOT_KNOWN must be
        /// assigned explicitly.
        /// </summary>
        NOT_KNOWN = 9,
        LIVE_MODE = 1,
        PLAYBACK_MODE = 2
    }

    enum PTZmode
    {
        NOT_SET = 0,
        IS_PTZ = 1,
        NOT_PTZ = 2
    }

    /// <summary>
    /// Per-camera state; the shape, trajectory and marker arrays are each sized to
    /// MAX_CONCURRENT_OBJECTS.
    /// </summary>
    internal class BIT_CameraObj
    {
        /// <summary>
        /// The local, attached instance of the VCD (Video Content Descriptor) decoder
        /// </summary>
        public CVCDDecoder _vcdDec = new CVCDDecoder();

        /// <summary>
        /// The multi-purpose internal instance of a VCD (Video Content Descriptor) object
        /// </summary>
        public VCDObject VcdData = new VCDObject();

        /// <summary>
        /// Genral Bounding Box that is applied to each note packet for the specified camera
        /// </summary>
        public BoundingBox _box;

        /// <summary>
        /// The id of the currently single displayed VCD object
        /// </summary>
        public uint _current_tracked_obj = 0;

        /// <summary>
        /// Wheter the camera is operated PTZ at a given time or not NOT_SET in the configuration
        /// </summary>
        public PTZmode CameraPtzMode = PTZmode.NOT_SET;

        /// <summary>
        /// is the Ixdalin PTZ Decoder in auto or click-to-track mode
        /// </summary>
        public EVCD_TrackerState _trackerState = EVCD_TrackerState.e_autotracking_undetermined_mode;

        /// <summary>
        /// Status of the Dome Camera Device
        /// </summary>
        public EVCD_DomeStatus _domeStatus = EVCD_DomeStatus.e_dome_not_available;

        /// <summary>
        /// The Metadata Source (Server) associated with the incoming Live Stream
        /// </summary>
        public MetadataLiveSource metadataSource;

        /// <summary>
        /// The Metadata Source (Server) associated with the incoming (relayed) Playback Stream
        /// </summary>
        public MetadataPlaybackSource metadataReplaySource;

        /// <summary>
        /// The WPF Shape to display the <see cref="VCDObject"/>s in.
        /// </summary>
        public Polygon[] _shapes = new Polygon[BCA_Definition.MAX_CONCURRENT_OBJECTS];

        /// <summary>
        /// If State is LIVE, use this var to capture the overlay id so they can be removed after a single frame display
        /// </summary>
        public ConcurrentBag<int> _overlay_id_list = new ConcurrentBag<int>();

        /// <summary>
        /// Generic Trajectory array
        /// </summary>
        public Polyline[] _trajectory = new Polyline[BCA_Definition.MAX_CONCURRENT_OBJECTS];

        /// <summary>
        /// Generic array of markers used in Bullet/Bubble/out of bounds display modes
        /// </summary>
        public Ellipse[] _outOfBoundsMarker = new Ellipse[BCA_Definition.MAX_CONCURRENT_OBJECTS];

        /// <summary>
        /// Used to throttle overlay display updates
        /// </summary>
        internal DateTime _overlayUpdateTime;

        /// <summary>
        /// used to throttle overlay display updates
        /// </summary>
        internal bool _overlayLocker;

        /// <summary>
        /// The user name of the device on which this plugin is used. 
        /// </summary>
        internal string _camName = "";

        public BIT_CameraObj()
        {
            if (_vcdDec == null)
            {
                _vcdDec = new CVCDDecoder();
            }
            _box = new BoundingBox();
            // Every slot is filled here, so entries 0 to MAX_CONCURRENT_OBJECTS - 1 are non-null
            // until the finalizer clears them.
            for (int i = 0; i < BCA_Definition.MAX_CONCURRENT_OBJECTS; i++)
            {
                _shapes[i] = new Polygon();
                _shapes[i].Tag = "00000";
                // One handler fits all four events because MouseButtonEventArgs derives from
                // MouseEventArgs.
                _shapes[i].MouseEnter += BIT_CameraObj_MouseEnter;
                _shapes[i].MouseDown += BIT_CameraObj_MouseEnter;
                _shapes[i].MouseLeave += BIT_CameraObj_MouseEnter;
                _shapes[i].MouseLeftButtonUp += BIT_CameraObj_MouseEnter;
                _trajectory[i] = new Polyline();
                _outOfBoundsMarker[i] = new Ellipse();
            }
        }

        private void BIT_CameraObj_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Clear all bounding boxes
        /// </summary>
        public void clearBoundingBox()
        {
            _box.Clear();
        }

        /// <summary>
        /// After this call _vcdDec is null, so a second call or any later decoder use throws
        /// NullReferenceException.
        /// </summary>
        public void closeVCDDecoder()
        {
            _vcdDec.Dispose();
            _vcdDec = null;
        }

        public void addBoundingBox(Box overlayBox, VideoOS.Platform.Client.ImageViewerAddOn addon)
        {
            _box.insert(overlayBox, addon);
        }

        public void setTrackerState(EVCD_TrackerState state)
        {
            _trackerState = state;
        }

        public void setDomeStatus(EVCD_DomeStatus status)
        {
            _domeStatus = status;
        }

        /// <summary>
        /// ConcurrentBag accepts concurrent adds and duplicates, and it keeps no insertion order.
        /// </summary>
        public void addOverlayId(int id)
        {
            try
            {
                _overlay_id_list.Add(id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This runs only when the garbage collector finalizes the object. It only clears array
        /// slots, so the decoder must be released through closeVCDDecoder.
        /// </summary>
        ~BIT_CameraObj()
        {
            for (int i = 0; i < BCA_Definition.MAX_CONCURRENT_OBJECTS; i++)
            {
                _shapes[i] = null;
                _trajectory[i] = null;
                _outOfBoundsMarker[i] = null;
            }
        }
    }
}
