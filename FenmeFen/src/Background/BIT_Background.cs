/*
 * Watches every camera view item in the smart client, finds the metadata device related to its
 * camera, and opens live and playback metadata sources for it. Each metadata packet is routed by
 * its live source back to a camera entry. The decoder payload inside the packet is decoded, and
 * the decoded objects are drawn into the viewer's shapes overlay as outlines, trajectories or edge
 * markers for objects out of view. State is shared through three tables: camera entries keyed by
 * FQID, overlay ids keyed by viewer, and the list of active viewers. Workspace messages switch the
 * mode flag and the live sources on or off. In live mode, mouse handlers hit-test the stored boxes
 * and post tracking commands to the camera.
 */
using ipp_dotnet__vcd_decoder;

using FenmeFen.Logger;
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Shapes;

using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Live;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Metadata;

using VideoOS.Platform.Data;
using FenmeFen.Client;


namespace FenmeFen.Background
{
    /// <summary>
    /// Runs only in the smart client. Init hooks the new-viewer event, the workspace and theme
    /// messages and the timer, and Close undoes those four registrations; per-viewer handlers are
    /// detached in ImageViewerAddOn_WhenClosed instead.
    /// </summary>
    class BIT_Background : BackgroundPlugin
    {
        /// <summary>
        /// Set inside Init's try block, so it stays null when the plugin is disabled. setupMetadata
        /// and the property-changed handler reach the shared tables through this static reference
        /// rather than through this.
        /// </summary>
        public static BIT_Background Instance;
        /// <summary>
        /// Starts as NOT_KNOWN, so mouse hit-testing, right-click commands and toolbar enabling
        /// stay off until a "Live" workspace message sets LIVE_MODE. Being volatile, every read
        /// sees the latest value written by the message handler.
        /// </summary>
        private volatile ImageViewerAddonState _applicationMode = ImageViewerAddonState.NOT_KNOWN;
        /// <summary>
        /// Holds the camera of the most recent viewer set up by setupMetadata. Playback, unknown
        /// mode and stop-live reset it to null, so the next viewer set up is always treated as a
        /// different camera.
        /// </summary>
        private FQID _currentSelectedCamera;
        /// <summary>
        /// One entry per camera FQID, holding the live and replay sources, the decoder, the box
        /// store and the reusable shapes. The property-changed handler and setupMetadata may add an
        /// entry with no sources, and installMetadataSource then replaces it with one that has
        /// sources. An entry is removed when the last viewer of its camera closes, when the mode
        /// becomes unknown, or when the live source fails to start.
        /// </summary>
        private ConcurrentDictionary<FQID, BIT_CameraObj> _cameraInfoLookupTable = new ConcurrentDictionary<FQID, BIT_CameraObj>();
        /// <summary>
        /// Maps each viewer to the guid of its shapes overlay. DrawOverlay and
        /// clearOverlaysfromAddons only draw to viewers that have an entry here.
        /// </summary>
        private ConcurrentDictionary<ImageViewerAddOn, Guid> _overlayLookupTable = new ConcurrentDictionary<ImageViewerAddOn, Guid>();
        /// <summary>
        /// Viewers are added and removed while holding a lock on this list object itself.
        /// </summary>
        private List<ImageViewerAddOn> _activeImageViewerAddOns = new List<ImageViewerAddOn>();
        /// <summary>
        /// Object id under the mouse pointer, or -1 when the pointer is over no stored box.
        /// </summary>
        private int _selectedObject = -1;

        /// <summary>
        /// Auto-resets every 2 seconds once Init has started it; Close stops it and detaches its
        /// handler.
        /// </summary>
        System.Timers.Timer _groomingTimer = new System.Timers.Timer();

        /// <summary>
        /// These placeholder colors hold only until ReadColorSettings parses the option strings.
        /// Later drawing reads only their R, G and B bytes.
        /// </summary>
        private Color _colorRegularObject = Color.AliceBlue;
        private Color _colorAlarmObject = Color.AliceBlue;
        private Color _colorFireObject = Color.AliceBlue;
        private Color _colorObjectTrace = Color.AliceBlue;
        private Color _colorSmokeObject = Color.AliceBlue;
        private Color _colorThermalAlarmObject = Color.AliceBlue;
        private Color _colorThermalObject = Color.AliceBlue;
        private Color _colorOOB = Color.AliceBlue;

        /// <summary>
        /// The handles returned by RegisterReceiver, kept so that Close can unregister the same
        /// receivers.
        /// </summary>
        private object _applicationModeReceiver;
        private object _themeChangedReceiver;

        /// <summary>
        /// The relative image position from the last mouse move in live mode. It is null until the
        /// first such move.
        /// </summary>
        private Tuple<double, double> _current_mouse_loc;
        /// <summary>
        /// A fixed overlay id passed to ClearOverlay. It is separate from the guid-based shapes
        /// overlays that DrawOverlay updates.
        /// </summary>
        private const int _UNIFIED_OVERLAY = 8490;

        /// <summary>
        /// Holds the theme type's name as a string. It is static and public, written in Init and on
        /// every theme change, and only the values "Light" and "Dark" cause a message to be sent.
        /// </summary>
        public static string _currentTheme = "";

        public override Guid Id => BCA_Definition.FenmeFenBackgroundPlugin;

        public override string Name => "PelteNix";

        public override List<EnvironmentType> TargetEnvironments => new List<EnvironmentType> { EnvironmentType.SmartClient };

        /// <summary>
        /// A single command builder shared by the instance handlers and the static
        /// setTrackerStateBasedOnFQID.
        /// </summary>
        static RcpCommand _RcpCommand = new RcpCommand();

        /// <summary>
        /// Unregisters the global hooks only. Live sources still held in _cameraInfoLookupTable are
        /// not closed here.
        /// </summary>
        public override void Close()
        {
            _groomingTimer.Stop();
            _groomingTimer.Elapsed -= _groomingTimer_Elapsed;
            ClientControl.Instance.NewImageViewerControlEvent -= NewImageViewerControlEvent;
            EnvironmentManager.Instance.UnRegisterReceiver(_applicationModeReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(_themeChangedReceiver);
        }


        /// <summary>
        /// The timer starts before the try block and Instance is the first statement inside it, so
        /// both are in effect even when a later registration throws. Sending the current theme once
        /// at startup gives listeners the initial theme without waiting for a change. A theme type
        /// other than Light or Dark sends nothing.
        /// </summary>
        public override void Init()
        {

            // When the option is off, nothing is registered and Instance stays null.
            if (!FenmeFen.Client.BIT_OptionsDialogPlugin.EnablePlugin)
                return;

            // Init some vars

            _groomingTimer.Interval = 2000; // 2 seconds
            _groomingTimer.Elapsed += _groomingTimer_Elapsed;
            _groomingTimer.AutoReset = true;
            _groomingTimer.Start();

            try
            {
                Instance = this; // Save singleton instance so we can reference data from other plugins.

                _currentSelectedCamera = null;

                ClientControl.Instance.NewImageViewerControlEvent += NewImageViewerControlEvent;

                // The workspace message carries its mode in Data; ApplicationModeChangedMessage
                // compares its ToString() with "Playback" and "Live".
                _applicationModeReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(ApplicationModeChangedMessage),
                new MessageIdFilter(MessageId.SmartClient.ShownWorkSpaceChangedIndication));
                
                _themeChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(ThemeChangedIndicationHandler),
                new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication));

                _currentTheme = ClientControl.Instance.Theme.ThemeType.ToString();
                if (_currentTheme == "Light")
                {
                    VideoOS.Platform.Messaging.Message message = new VideoOS.Platform.Messaging.Message("BIT.ThemeChange.Light");
                    EnvironmentManager.Instance.SendMessage(message);
                }
                else if (_currentTheme == "Dark")
                {
                    VideoOS.Platform.Messaging.Message message = new VideoOS.Platform.Messaging.Message("BIT.ThemeChange.Dark");
                    EnvironmentManager.Instance.SendMessage(message);
                }

                // ColorTranslator.FromHtml throws on a string it cannot parse, and the catch below
                // logs that. Colors parsed before the failing one keep their new values.
                ReadColorSettings();

            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_CLIENT, "BIT: Could not Init: " + e.ToString());
            }

        }

        /// <summary>
        /// Gives every active viewer exactly one empty shapes overlay at z-order 100 that follows
        /// digital zoom. An existing overlay is removed and replaced, so drawing always goes to the
        /// newest id in _overlayLookupTable.
        /// </summary>
        private void OverlaySetup()
        {
            // Called after every new viewer is added, so each call also replaces the overlay of
            // every earlier viewer. Each addon gets its own UI-thread callback, and the foreach
            // variable is captured separately on each pass.
            foreach (ImageViewerAddOn addon in _activeImageViewerAddOns)
            {
                if (addon != null)
                {
                    ClientControl.Instance.CallOnUiThread(() =>
                    {
                        // The lock keeps this check-then-replace from interleaving with the
                        // removal in ImageViewerAddOn_WhenClosed.
                        lock (_overlayLookupTable)
                        {
                            if (!_overlayLookupTable.ContainsKey(addon))
                            {
                                var guid = addon.ShapesOverlayAdd(new List<Shape>(), new ShapesOverlayRenderParameters
                                {
                                    FollowDigitalZoom = true,
                                    ZOrder = 100
                                });
                                _overlayLookupTable[addon] = guid;
                            }
                            else
                            {
                                addon.ShapesOverlayRemove(_overlayLookupTable[addon]);
                                _overlayLookupTable[addon] = addon.ShapesOverlayAdd(new List<Shape>(), new ShapesOverlayRenderParameters
                                {
                                    FollowDigitalZoom = true,
                                    ZOrder = 100
                                });
                            }
                        }
                    });
                }
            }
        }

        private void _groomingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

        }

        /// <summary>
        /// Blanks what is drawn on every active viewer but keeps the overlay ids. It clears the
        /// fixed overlay and pushes an empty shape list to the shapes overlay, so later DrawOverlay
        /// calls can write to the same guid again.
        /// </summary>
        private void clearOverlaysfromAddons()
        {
            try
            {
                foreach (ImageViewerAddOn addon in _activeImageViewerAddOns)
                {
                    if (addon != null)
                    {
                        ClientControl.Instance.CallOnUiThread(() =>
                        {
                            addon.ClearOverlay(_UNIFIED_OVERLAY);

                            if (_overlayLookupTable.ContainsKey(addon))
                            {
                                addon.ShapesOverlayUpdate(_overlayLookupTable[addon], new List<Shape>(), new ShapesOverlayRenderParameters
                                {
                                    ZOrder = 100,
                                });
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Message Handler for the application Playback / Live Mode
        /// </summary>
        /// <param name="message"></param>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        private object ApplicationModeChangedMessage(VideoOS.Platform.Messaging.Message message, FQID destination, FQID source)
        {

            // A null message or null Data leaves the mode and all state unchanged.
            if (message != null && message.Data != null)
            {
                if (message.Data.ToString() == "Playback")
                {
                    // Playback keeps the camera entries, so the recorded-image handler can still
                    // find each camera's replay source.
                    _applicationMode = ImageViewerAddonState.PLAYBACK_MODE;

                    DisableToolBarAllToolbars();
                    DisableAllLiveConnections();
                    // Clearing the selection makes the next setupMetadata treat any viewer's
                    // camera as new.
                    _currentSelectedCamera = null;


                }
                else if (message.Data.ToString() == "Live")
                {
                    _applicationMode = ImageViewerAddonState.LIVE_MODE;
                    // Only the live sources are restarted here. The toolbar stays disabled until a
                    // decoded packet reports a dome status other than off.
                    EnableAllLiveConnections();


                }
                else
                {
                    // Any other workspace value also stops the live sources and drops every camera
                    // entry. A later property change or new viewer must create the entry again.
                    _applicationMode = ImageViewerAddonState.NOT_KNOWN;

                    DisableToolBarAllToolbars();
                    DisableAllLiveConnections();
                    _cameraInfoLookupTable.Clear();
                    _currentSelectedCamera = null;
                }

            }
            return null;
        }

        /// <summary>
        /// Sends one disable message for each camera entry, whether or not that entry has sources.
        /// </summary>
        private void DisableToolBarAllToolbars()
        {
            foreach (KeyValuePair<FQID, BIT_CameraObj> cam in _cameraInfoLookupTable)
            {
                DisableToolBar(cam.Key);
            }
        }

        /// <summary>
        /// Placeholder entries, which have no live source, are skipped. The same rule applies in
        /// EnableAllLiveConnections.
        /// </summary>
        private void DisableAllLiveConnections()
        {

            foreach (KeyValuePair<FQID, BIT_CameraObj> cam in _cameraInfoLookupTable)
            {
                if (cam.Value.metadataSource != null)
                {
                    cam.Value.metadataSource.LiveModeStart = false;
                }
            }
        }

        private void EnableAllLiveConnections()
        {

            foreach (KeyValuePair<FQID, BIT_CameraObj> cam in _cameraInfoLookupTable)
            {
                if (cam.Value.metadataSource != null)
                {
                    cam.Value.metadataSource.LiveModeStart = true;
                }
            }
        }

        /// <summary>
        /// Sends the same message as Init. The theme is read from the client again rather than
        /// taken from the message.
        /// </summary>
        private object ThemeChangedIndicationHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID source)
        {

            _currentTheme = ClientControl.Instance.Theme.ThemeType.ToString();
            if (_currentTheme == "Light")
            {
                VideoOS.Platform.Messaging.Message m = new VideoOS.Platform.Messaging.Message("BIT.ThemeChange.Light");
                EnvironmentManager.Instance.SendMessage(m);
            }
            else if (_currentTheme == "Dark")
            {
                VideoOS.Platform.Messaging.Message m = new VideoOS.Platform.Messaging.Message("BIT.ThemeChange.Dark");
                EnvironmentManager.Instance.SendMessage(m);
            }
            return null;
        }

        /// <summary>
        /// Every package of metadata we receive triggers an event inside here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="imageViewerAddOn"></param>
        void OnLiveContentEvent(MetadataLiveSource sender, MetadataLiveContent e, ImageViewerAddOn imageViewerAddOn)
        {
            if (e.Content != null)
            {
                analyzeMetadataStream(sender, e.Content, imageViewerAddOn);
            }
        }

        /// <summary>
        /// Unhooks every viewer and mouse event. The viewer's overlay is removed before the viewer
        /// is forgotten, and when no other viewer shows its camera, the camera entry is dropped
        /// and its live source closed.
        /// </summary>
        private void ImageViewerAddOn_WhenClosed(object sender, EventArgs e)
        {
            ImageViewerAddOn cameraViewer = sender as ImageViewerAddOn;
            if (cameraViewer != null)
            {
                cameraViewer.PropertyChangedEvent -= ImageViewerAddOn_PropertyChangedEvent;
                cameraViewer.RecordedImageReceivedEvent -= ImageViewerAddOn_RecordedImageReceivedEvent;
                cameraViewer.CloseEvent -= ImageViewerAddOn_WhenClosed;
                cameraViewer.StartLiveEvent -= ImageViewerAddOn_StartLiveEvent;
                cameraViewer.StopLiveEvent -= ImageViewerAddOn_StopLiveEvent;
                UnRegisterMouseEvents(cameraViewer);

                // The overlay is removed while the viewer is still alive, under the same lock
                // OverlaySetup uses.
                lock (_overlayLookupTable)
                {
                    if (_overlayLookupTable.ContainsKey(cameraViewer))
                    {
                        cameraViewer.ShapesOverlayRemove(_overlayLookupTable[cameraViewer]);
                        _overlayLookupTable.TryRemove(cameraViewer, out Guid removedGuid);
                    }
                }

                lock (_activeImageViewerAddOns)
                {
                    if (_activeImageViewerAddOns.Contains(cameraViewer))
                    {
                        _activeImageViewerAddOns.Remove(cameraViewer);
                    }

                    // The camera entry is dropped only when no remaining viewer shows the same
                    // camera, because TryRemove runs only after the Any check fails. For example,
                    // with two viewers on camera A, closing the first removes nothing and closing
                    // the second removes the entry and closes its live source.
                    if (cameraViewer.CameraFQID != null && !_activeImageViewerAddOns.Any(a => cameraViewer.CameraFQID.Equals(a.CameraFQID))
                        && _cameraInfoLookupTable.TryRemove(cameraViewer.CameraFQID, out BIT_CameraObj closedCamera) && closedCamera.metadataSource != null)
                    {
                        closedCamera.metadataSource.Close();
                    }
                }

            }
        }


        /// <summary>
        /// Clients Start Live Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageViewerAddOn_StartLiveEvent(object sender, PassRequestEventArgs e)
        {

            // Restarts the live sources of every camera, not just this viewer's camera. The mode
            // flag is left as it is; only the workspace message changes it.
            EnableAllLiveConnections();

        }

        /// <summary>
        /// Initialize metadata sources etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private bool setupMetadata(object sender)
        {

            // The camera's first related item of Kind.Metadata is used as the metadata device. A
            // camera with none returns false, so its viewer gets no event handlers. A false return
            // also follows any exception thrown inside the try block.
            ImageViewerAddOn imageViewerAddOn = sender as ImageViewerAddOn;

            Item sourceCamera = Configuration.Instance.GetItem(imageViewerAddOn.CameraFQID);

            var props = sourceCamera.Properties;

            List<Item> related = sourceCamera.GetRelated();

            Item metadataItem = null;

            foreach (Item i in related)
            {
                if (i.FQID.Kind == Kind.Metadata)
                {
                    metadataItem = i;
                    break;
                }
            }

            if (metadataItem == null)
                return false;

            try
            {
                // Colors are re-read here as well as in Init, so changed options take effect for
                // the next viewer that is set up.
                ReadColorSettings();

                if (imageViewerAddOn != null)
                {
                    // Event Handler

                    RegisterMouseEvents(imageViewerAddOn);
                    // Turns off the viewer's own metadata overlay, leaving this plugin's shapes
                    // overlay as the only drawing of metadata.
                    imageViewerAddOn.ShowMetadataOverlay = false;

                    // The toolbar starts disabled. analyzeMetadataStream enables it once a decoded
                    // packet reports the dome as not off.
                    DisableToolBar(imageViewerAddOn.CameraFQID);

                    if (imageViewerAddOn.CameraFQID != null)
                    {
                        // Setup metadata objects

                        if (Instance._currentSelectedCamera != imageViewerAddOn.CameraFQID)
                        {
                            // not the current camera? forget about the current camera then...

                            Instance._currentSelectedCamera = imageViewerAddOn.CameraFQID;

                            // create a new entry in the ui table if it does not exist
                            if (!Instance._cameraInfoLookupTable.ContainsKey(imageViewerAddOn.CameraFQID))
                            {
                                // The update delegate runs only if another caller inserted the key
                                // after the ContainsKey check. In that case it replaces the stored
                                // value, so the table ends up holding camObj either way.
                                var camObj = new BIT_CameraObj();

                                Instance._cameraInfoLookupTable.AddOrUpdate(imageViewerAddOn.CameraFQID, camObj,
                                    (key, existingVal) =>
                                    {
                                        // If this delegate is invoked, then the key already exists.

                                        // set the newly created identifier object if the key doesnt exist yet
                                        if (!ReferenceEquals(camObj, existingVal))
                                        {
                                            existingVal = camObj;
                                        }

                                        return existingVal;
                                    });
                            }
                            // setup the metadata streams
                        }

                        // This runs for every viewer, even when the camera is already selected. A
                        // second viewer of the same camera therefore replaces the entry, which
                        // closes the first viewer's live source and binds the new source to the
                        // second viewer.
                        installMetadataSource(metadataItem, imageViewerAddOn.CameraFQID, imageViewerAddOn);
                    }
                }

            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts each option string to a color with ColorTranslator.FromHtml, which accepts
        /// "#RRGGBB" strings and known color names. Alpha is ignored later, because drawing builds
        /// colors with FromRgb.
        /// </summary>
        private void ReadColorSettings()
        {
            _colorRegularObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorRegularObject);
            _colorAlarmObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorAlarmObject);
            _colorFireObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorFireObject);
            _colorObjectTrace = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorObjectTrace);
            _colorSmokeObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorSmokeObject);
            _colorThermalAlarmObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorThermalAlarmObject);
            _colorThermalObject = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorThermalObject);
            _colorOOB = System.Drawing.ColorTranslator.FromHtml(BIT_OptionsDialogPlugin.ColorOutOfBounds);
        }

        private void imageViewerAddOn_MouseMoveEvent(object sender, MouseEventArgs e)
        {
            ImageViewerAddOn imageViewerAddOn = sender as ImageViewerAddOn;

            if (imageViewerAddOn != null)
            {
                // Hit-testing happens only in live mode and only for cameras that have an entry.
                // Placeholder entries pass this check but have no boxes until a packet has been
                // drawn.
                if (_applicationMode == ImageViewerAddonState.LIVE_MODE && imageViewerAddOn.CameraFQID != null && _cameraInfoLookupTable.ContainsKey(imageViewerAddOn.CameraFQID))
                {
                    // This field is assigned first because objectSelectedOverlay reads
                    // _current_mouse_loc rather than its parameter.
                    _current_mouse_loc = imageViewerAddOn.ConvertUserControlToRelativeImagePosition(e.Location);
                    _selectedObject = objectSelectedOverlay(_current_mouse_loc, imageViewerAddOn.CameraFQID);
                }
            }
        }


        /// <summary>
        /// Send new right click coordinates to camera.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageViewerAddOn_MouseRightClickEvent(object sender, MouseEventArgs e)
        {
            // Converts the click to a relative image position and checks it against the boxes last
            // stored for this camera. Clicks outside live mode, or on cameras without an entry,
            // are ignored.
            ImageViewerAddOn imageViewerAddOn = sender as ImageViewerAddOn;

            if (imageViewerAddOn != null)
            {
                if (_applicationMode == ImageViewerAddonState.LIVE_MODE)
                {
                    FQID cameraFQID = imageViewerAddOn.CameraFQID;

                    if (cameraFQID != null)
                    {
                        if (_cameraInfoLookupTable.ContainsKey(imageViewerAddOn.CameraFQID))
                        {
                            var pointTup = imageViewerAddOn.ConvertUserControlToRelativeImagePosition(e.Location);

                            sendRcpTrackingCmd(pointTup, imageViewerAddOn.CameraFQID, _cameraInfoLookupTable[cameraFQID]._box);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// General Status of the Metadata Live Sources
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnLiveStatusEvent(object sender, VideoOS.Platform.Live.LiveStatusEventArgs args)
        {
        }

        /// <summary>
        /// Only camera view items get metadata. Viewers whose setup fails are still tracked and get
        /// an overlay, but receive no events. A viewer whose setup throws is logged and left out.
        /// </summary>
        private void NewImageViewerControlEvent(ImageViewerAddOn imageViewerAddOn)
        {
            try
            {
                if (imageViewerAddOn != null && imageViewerAddOn.ImageViewerType == ImageViewerType.CameraViewItem)
                {
                    // Event handlers are registered only when setup succeeds. The viewer is still
                    // added to the list, and OverlaySetup runs afterwards so that the new viewer
                    // is included in its loop.
                    if (setupMetadata(imageViewerAddOn))
                    {
                        RegisterEvents(imageViewerAddOn);
                    }
                    lock (_activeImageViewerAddOns)
                    {
                        _activeImageViewerAddOns.Add(imageViewerAddOn);
                    }
                    OverlaySetup();
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_CLIENT, "BIT: Could not set up the camera view: " + e.ToString());
            }
        }


        /// <summary>
        /// These are the same five events that ImageViewerAddOn_WhenClosed detaches.
        /// </summary>
        private void RegisterEvents(ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.PropertyChangedEvent += ImageViewerAddOn_PropertyChangedEvent;
            imageViewerAddOn.RecordedImageReceivedEvent += ImageViewerAddOn_RecordedImageReceivedEvent;
            imageViewerAddOn.CloseEvent += ImageViewerAddOn_WhenClosed;
            imageViewerAddOn.StartLiveEvent += ImageViewerAddOn_StartLiveEvent;
            imageViewerAddOn.StopLiveEvent += ImageViewerAddOn_StopLiveEvent;
        }


        /// <summary>
        /// Clients Stop Live Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageViewerAddOn_StopLiveEvent(object sender, PassRequestEventArgs e)
        {
            // The order matches the Playback branch, and the overlays are also blanked so that no
            // stale outlines stay on screen.
            DisableToolBarAllToolbars();
            DisableAllLiveConnections();
            _currentSelectedCamera = null;
            clearOverlaysfromAddons();
        }

        /// <summary>
        /// When properties change, e.g. we are playing new video or have new FQIDs, we check here if metadata streams are available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageViewerAddOn_PropertyChangedEvent(object sender, EventArgs e)
        {
            // A new FQID gets only a placeholder entry with no sources. Sources are installed only
            // through setupMetadata.
            ImageViewerAddOn imageViewerAddOn = sender as ImageViewerAddOn;

            if (imageViewerAddOn != null)
            {
                if (imageViewerAddOn.CameraFQID != null) // new fqid - are there metadata streams at that position?
                {

                    if (!Instance._cameraInfoLookupTable.ContainsKey(imageViewerAddOn.CameraFQID))
                    {
                        var camObj = new BIT_CameraObj();

                        Instance._cameraInfoLookupTable.AddOrUpdate(imageViewerAddOn.CameraFQID, camObj,
                            (key, existingVal) =>
                            {
                                // If this delegate is invoked, then the key already exists.

                                // set the newly created identifier object if the key doesnt exist yet
                                if (!ReferenceEquals(camObj, existingVal))
                                {
                                    existingVal = camObj;
                                }

                                return existingVal;
                            });
                    }
                }

            }
        }
        /// <summary>
        /// We received a new recorded image - we need to have a look at the metadata stream, what is in there.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageViewerAddOn_RecordedImageReceivedEvent(object sender, RecordedImageReceivedEventArgs e)
        {
            ImageViewerAddOn imageViewerAddOn = sender as ImageViewerAddOn;

            if (imageViewerAddOn != null)
            {
                BIT_CameraObj currentCameraObj = null;
                try
                {
                    // The indexer throws when the camera has no entry, and the catch below absorbs
                    // that. The replay data is fetched for the frame's timestamp. The live source
                    // is passed as sender because analyzeMetadataStream finds the camera by
                    // matching that source.
                    currentCameraObj = _cameraInfoLookupTable[imageViewerAddOn.CameraFQID];

                    if (currentCameraObj.metadataReplaySource != null)
                    {
                        var data = currentCameraObj.metadataReplaySource.Get(e.DateTime);

                        analyzeMetadataStream(currentCameraObj.metadataSource, data.Content, imageViewerAddOn);
                    }
                }
                catch (Exception _e)
                {

                }

                // Queued after every recorded image, whether or not the metadata lookup succeeded.
                ClientControl.Instance.CallOnUiThread(() =>
                {
                    imageViewerAddOn.ClearOverlay(_UNIFIED_OVERLAY);

                });
            }
        }

        /// <summary>
        /// Finds the cameras in our lookup table based on the metadata source
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        List<FQID> getCamerasFromMetadataLive(MetadataLiveSource src)
        {
            // Matches by reference against each entry's live source. More than one camera can
            // match, and the caller uses only the first.
            List<FQID> cameras = new List<FQID>();

            lock (_cameraInfoLookupTable)
            {
                foreach (KeyValuePair<FQID, BIT_CameraObj> cam in _cameraInfoLookupTable)
                {
                    if (cam.Value.metadataSource == src)
                    {
                        cameras.Add(cam.Key);
                    }
                }
            }

            return cameras;
        }

        private void EnableToolBar(FQID cameraFQID)
        {
            // Outside live mode, no enable message is sent at all. DisableToolBar below sends its
            // message in every mode.
            if (_applicationMode == ImageViewerAddonState.LIVE_MODE)
            {

                VideoOS.Platform.Messaging.Message message = new VideoOS.Platform.Messaging.Message("BIT.ToolBar");
                message.Data = new BCA_Definition.ToolBarMessageData { isEnabled = true, CameraFQID = cameraFQID };
                EnvironmentManager.Instance.SendMessage(message);
            }
        }

        private void DisableToolBar(FQID cameraFQID)
        {

            VideoOS.Platform.Messaging.Message message = new VideoOS.Platform.Messaging.Message("BIT.ToolBar");
            message.Data = new BCA_Definition.ToolBarMessageData { isEnabled = false, CameraFQID = cameraFQID };
            EnvironmentManager.Instance.SendMessage(message);
        }


        private void RegisterMouseEvents(ImageViewerAddOn imageViewerAddOn)
        {
            // Removing a handler that is not attached has no effect in C#, so removing first
            // guarantees each handler is attached exactly once.
            UnRegisterMouseEvents(imageViewerAddOn);
            imageViewerAddOn.MouseMoveEvent += imageViewerAddOn_MouseMoveEvent;
            imageViewerAddOn.MouseRightClickEvent += imageViewerAddOn_MouseRightClickEvent;
        }

        private void UnRegisterMouseEvents(ImageViewerAddOn imageViewerAddOn)
        {
            imageViewerAddOn.MouseMoveEvent -= imageViewerAddOn_MouseMoveEvent;
            imageViewerAddOn.MouseRightClickEvent -= imageViewerAddOn_MouseRightClickEvent;
        }

        /// <summary>
        /// Returns the object id of the stored box that contains the last pointer position, or -1
        /// when nothing matches, when the camera is null or unknown, or when the mode is not live.
        /// </summary>
        private int objectSelectedOverlay(Tuple<double, double> _relative_loc, FQID camera)
        {
            if (_applicationMode == ImageViewerAddonState.LIVE_MODE && camera != null)
            {
                if (_cameraInfoLookupTable.ContainsKey(camera))
                {

                    var clicked_box = _cameraInfoLookupTable[camera]._box.query_with_point(_current_mouse_loc.Item1, _current_mouse_loc.Item2);
                    if (clicked_box.HasValue)
                    {
                        return clicked_box.Value._object_id;
                    }
                }
            }
            return -1;
        }

        private void sendRcpTrackingCmd(Tuple<double, double> rel, FQID cameraFQID, BoundingBox box)
        {
            // No message is posted when the click falls outside every box. On a hit, CLICK is
            // posted first and then OBJECT, with the id in uppercase hex prefixed by "0x"; for
            // example, id 26 becomes "0x1A".
            var clicked_box = box.query_with_point(rel.Item1, rel.Item2);

            if (clicked_box != null)
            {
                VideoOS.Platform.EnvironmentManager.Instance.PostMessage(new VideoOS.Platform.Messaging.Message("Control.CameraCommandGet", _RcpCommand.GetRcpCommand("CLICK").getCmd("")), cameraFQID);
                VideoOS.Platform.EnvironmentManager.Instance.PostMessage(new VideoOS.Platform.Messaging.Message("Control.CameraCommandGet", _RcpCommand.GetRcpCommand("OBJECT").getCmd("0x" + clicked_box.Value._object_id.ToString("X"))), cameraFQID);

            }
        }


        /// <summary>
        /// Maps the tracker state to one command posted to the given camera. A null camera, or any
        /// state other than OFF, AUTO or CLICK, posts nothing.
        /// </summary>
        static internal void setTrackerStateBasedOnFQID(iTrackerState state, FQID currentCamera)
        {
            if (currentCamera != null)
            {
                if (state == iTrackerState.OFF)
                {
                    EnvironmentManager.Instance.PostMessage(new VideoOS.Platform.Messaging.Message("Control.CameraCommandGet", _RcpCommand.GetRcpCommand("OFF").getCmd("")), currentCamera);
                }
                else if (state == iTrackerState.AUTO)
                {
                    EnvironmentManager.Instance.PostMessage(new VideoOS.Platform.Messaging.Message("Control.CameraCommandGet", _RcpCommand.GetRcpCommand("AUTO").getCmd("")), currentCamera);
                }
                else if (state == iTrackerState.CLICK)
                {
                    EnvironmentManager.Instance.PostMessage(new VideoOS.Platform.Messaging.Message("Control.CameraCommandGet", _RcpCommand.GetRcpCommand("CLICK").getCmd("")), currentCamera);
                }
            }
        }

        /// <summary>
        /// Installs the metadata source based on the configured metadata device
        /// </summary>
        /// <param name="metadataItem"></param>
        /// <param name="cameraFQID"></param>
        /// <param name="imageViewerAddOn"></param>
        public void installMetadataSource(Item metadataItem, FQID cameraFQID, ImageViewerAddOn imageViewerAddOn)
        {
            if (metadataItem != null)
            {
                // The playback and live sources are built from the same metadata item before the
                // entry is touched.
                MetadataPlaybackSource replaySrc = new MetadataPlaybackSource(metadataItem);

                MetadataLiveSource liveSrc = new MetadataLiveSource(metadataItem);
                if (liveSrc != null)
                {

                    // An existing entry is replaced by a fresh camera object that carries the new
                    // sources, so the old live source is closed and the old decoder and shapes are
                    // dropped. A camera seen for the first time gets an entry that carries them too.
                    if (_cameraInfoLookupTable.ContainsKey(cameraFQID)) // create a new cam obj
                    {
                        BIT_CameraObj value = null;

                        var removeSucc = _cameraInfoLookupTable.TryRemove(cameraFQID, out value);
                        // The replaced entry's live source is closed, so it stops streaming.
                        if (value != null && value.metadataSource != null)
                        {
                            value.metadataSource.Close();
                        }
                        var newCamObj = new BIT_CameraObj();

                        newCamObj.metadataSource = liveSrc;
                        newCamObj.metadataReplaySource = replaySrc;

                        var AddUpdateSucc = _cameraInfoLookupTable.AddOrUpdate(cameraFQID, newCamObj,
                            (key, existingVal) =>
                            {
                                // If this delegate is invoked, then the key already exists.

                                // set the newly created identifier object if the key doesnt exist yet
                                if (!ReferenceEquals(existingVal, newCamObj))
                                {
                                    existingVal = newCamObj;
                                }

                                return existingVal;
                            });

                        // The warning is logged only when an old entry was removed but the stored
                        // value is not the new object.
                        if (!AddUpdateSucc.Equals(newCamObj) && removeSucc)
                        {
                            BIT_Logger.Log("Error Update not successful. Please check why");
                        }

                    }
                    else
                    {
                        var camObj = new BIT_CameraObj();
                        camObj.metadataSource = liveSrc;
                        camObj.metadataReplaySource = replaySrc;

                        _cameraInfoLookupTable.TryAdd(cameraFQID, camObj);
                    }

                    try
                    {
                        // Init runs before the handlers are attached. If it throws, the catch
                        // below removes the entry that was just stored, so the camera ends up with
                        // no entry.
                        liveSrc.Init();

                        // The handler captures this specific viewer, so content from this source
                        // is always drawn on the viewer that installed it. The handler is never
                        // detached; the source is closed when its entry is replaced or released.
                        liveSrc.LiveContentEvent += (sender, e) =>
                        {
                            OnLiveContentEvent(sender, e, imageViewerAddOn);
                        };
                        liveSrc.LiveStatusEvent += OnLiveStatusEvent;

                        try
                        {
                            // A replay failure is logged on its own and does not undo the live
                            // setup.
                            replaySrc.Init();
                        }
                        catch (Exception e)
                        {
                            EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_CLIENT, "BIT: Could not Init: " + e.ToString());

                            replaySrc = null;
                        }
                    }
                    catch (Exception e)
                    {
                        EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_CLIENT, "BIT: Could not Init: " + e.ToString());

                        liveSrc = null;
                        replaySrc = null;

                        BIT_CameraObj value = null;
                        _cameraInfoLookupTable.TryRemove(cameraFQID, out value);
                    }
                }
            }

        }

        /// <summary>
        /// Is called every time we receive a metadata stream from a live or recorded source. We need to clear old bounding boxes here first.
        /// </summary>
        /// <param name="sender">MetadataLiveSource of the camera</param>
        /// <param name="e"></param>
        /// <param name="imageViewerAddOn"></param>
        private void analyzeMetadataStream(MetadataLiveSource sender, VideoOS.Platform.Metadata.MetadataContent e, ImageViewerAddOn imageViewerAddOn)
        {
            // Only the first camera whose entry holds this source is used. Its boxes are cleared
            // before decoding, so hit-tests never see boxes from an earlier packet.
            var cameras = getCamerasFromMetadataLive(sender);

            if (cameras.Count > 0)
            {
                if (cameras[0] != null)
                {
                    CVCDDecoder vcd = _cameraInfoLookupTable[cameras[0]]._vcdDec;
                    _cameraInfoLookupTable[cameras[0]].clearBoundingBox();

                    // try to decode packet
                    try
                    {

                        string metadataS = e.GetMetadataString();
                        // The payload is the text between the OriginalData tags, read as base64.
                        // For example, with the opening tag at index 10, the content starts at 24,
                        // and a closing tag at 40 gives 16 characters. Packets missing either tag
                        // skip decoding.
                        int start = metadataS.IndexOf("<OriginalData>");
                        int end = metadataS.IndexOf("</OriginalData>");

                        if ((start != -1) && (end != -1))
                        {
                            var base64 = System.Convert.FromBase64String(metadataS.Substring(start + "<OriginalData>".Length, end - (start + "<OriginalData>".Length)));
                            // A decode failure is logged, but processing still goes on with
                            // whatever objects the decoder currently holds.
                            if (!vcd.decodePacket(base64))
                            {
                                EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_VCDDEC, "BIT: Error decoding packet " + vcd.lastError());
                            }

                            if (vcd.getDomeStatus() != EVCD_DomeStatus.e_dome_off)
                            {
                                EnableToolBar(imageViewerAddOn.CameraFQID);
                            }

                        }

                    }
                    catch (Exception _e)
                    {
                        EnvironmentManager.Instance.Log(true, LoggingLevel.LOG_VCDDEC, "BIT: Cannot convert to base 64 " + _e.ToString());
                    }



                    // analyze metadata stream
                    processMetadataStream(sender, e.GetMetadataStream(), vcd, imageViewerAddOn);
                }
            }
        }

        /// <summary>
        /// Called after receiving a metadata stream object. Decides how to draw the overlay.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="str"></param>
        private void processMetadataStream(MetadataLiveSource sender, MetadataStream str, CVCDDecoder vcd, ImageViewerAddOn imageViewerAddOn)
        {
            // Takes a snapshot of the objects first, then stores the dome status and tracker mode
            // on the entry of the viewer's camera. When that entry is missing, DrawOverlay
            // receives null.
            var vcdObj = vcd.getObjects();//TAKE A SNAP SHOT OF THE WHOLE LIST

            _cameraInfoLookupTable.TryGetValue(imageViewerAddOn.CameraFQID, out BIT_CameraObj currObj);

            if (currObj != null)
            {

                currObj._domeStatus = vcd.getDomeStatus();
                currObj._trackerState = vcd.getAutoTrackerMode();

            }

            DrawOverlay(imageViewerAddOn, vcdObj, currObj);
        }

        /// <summary>
        /// Draws the overlay onto the camera view for streaming metadata.
        /// </summary>
        /// <param name="imageViewerAddOn"></param>
        /// <param name="vcdObjects"></param>
        /// <param name="camerObject"></param>
        private void DrawOverlay(ImageViewerAddOn imageViewerAddOn,
                                     IDictionary<uint, VCDObject> vcdObjects, BIT_CameraObj camerObject)
        {
            // With no open form, nothing is drawn. A call made off the UI thread is re-run
            // synchronously through the first open form's Invoke and then returns, so the body
            // below always runs on the UI thread.
            if (Application.OpenForms.Count > 0)
            {
                if (Application.OpenForms[0].InvokeRequired)
                {
                    Application.OpenForms[0].Invoke(new DrawOverlayDelegate(DrawOverlay), new object[] { imageViewerAddOn, vcdObjects, camerObject });
                    return;
                }

                List<Shape> shapesOverlayToDraw = new List<Shape>();

                // Object n in the dictionary's enumeration order uses slot n of the entry's
                // reusable shape, trajectory and marker lists. The index advances even for objects
                // that throw and are left out of the drawing.
                int index = 0;
                foreach (var objPair in vcdObjects)
                {
                    VCDObject obj = objPair.Value;

                    try
                    {
                        var width = imageViewerAddOn.PaintSize.Width;
                        var height = imageViewerAddOn.PaintSize.Height;

                        // The marker is a square whose side is 3% of the paint width. For example,
                        // a width of 1280 gives 38.4, which Convert.ToInt32 rounds to 38.
                        var BB_W = Convert.ToInt32(0.03 * width);
                        var BB_H = Convert.ToInt32(0.03 * width);


                        if (obj.m_isInView)
                        {
                            //Create the bounding box
                            camerObject.addBoundingBox(new Box() { _object_id = (int)obj.m_objectId, _x1 = obj.m_bbLeft * width, _x2 = obj.m_bbRight * width, _y1 = obj.m_bbTop * height, _y2 = obj.m_bbBottom * height }, imageViewerAddOn);

                            //draw the object bounding box
                            camerObject._shapes[index].Points.Clear();
                            // Outline points are clamped to 0..1 before scaling, so an outline
                            // never leaves the view. For example, (1.2, -0.1) becomes (1280, 0).
                            // Trajectory points below are scaled without clamping.
                            foreach (var p in obj.getShape())
                            {
                                camerObject._shapes[index].Points.Add(
                                    new System.Windows.Point(
                                        Convert.ToInt32(Math.Min(Math.Max(p.Key, 0.0), 1.0) * width),
                                        Convert.ToInt32(Math.Min(Math.Max(p.Value, 0.0), 1.0) * height))
                                        );
                            }

                            //draw the trajectory arrow
                            camerObject._trajectory[index].Points.Clear();

                            foreach (var p in obj.getTrajectory())
                            {
                                camerObject._trajectory[index].Points.Add(
                                    new System.Windows.Point(
                                        Convert.ToInt32(p.Key * width),
                                        Convert.ToInt32(p.Value * height))
                                        );
                            }
                            camerObject._trajectory[index].Stroke = new System.Windows.Media.SolidColorBrush
                            {
                                Color = System.Windows.Media.Color.FromRgb(_colorObjectTrace.R, _colorObjectTrace.G, _colorObjectTrace.B)
                            };

                            camerObject._trajectory[index].UseLayoutRounding = true;

                            //based on the thermal/alert mode, change the color of the bounding box
                            if (obj.m_isThermal)
                            {
                                if (obj.m_isAlarming)
                                {
                                    camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                    {
                                        Color = System.Windows.Media.Color.FromRgb(_colorThermalAlarmObject.R, _colorThermalAlarmObject.G, _colorThermalAlarmObject.B)
                                    };
                                }
                                else
                                {
                                    camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                    {
                                        Color = System.Windows.Media.Color.FromRgb(_colorThermalObject.R, _colorThermalObject.G, _colorThermalObject.B)
                                    };
                                }
                            }
                            else if (obj.m_class == "Flame")
                            {
                                camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                {
                                    Color = System.Windows.Media.Color.FromRgb(_colorFireObject.R, _colorFireObject.G, _colorFireObject.B)
                                };
                            }
                            else if (obj.m_class == "Smoke")
                            {

                                camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                {
                                    Color = System.Windows.Media.Color.FromRgb(_colorSmokeObject.R, _colorSmokeObject.G, _colorSmokeObject.B)
                                };
                            }
                            else if (obj.m_isAlarming)
                            {
                                camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                {
                                    Color = System.Windows.Media.Color.FromRgb(_colorAlarmObject.R, _colorAlarmObject.G, _colorAlarmObject.B)
                                };
                            }
                            else
                            {
                                camerObject._shapes[index].Stroke = new System.Windows.Media.SolidColorBrush
                                {
                                    Color = System.Windows.Media.Color.FromRgb(_colorRegularObject.R, _colorRegularObject.G, _colorRegularObject.B)
                                };
                            }

                            //shape is dashed if it is being tracked
                            if (obj.m_isTracked)
                            {
                                camerObject._shapes[index].StrokeDashArray = new System.Windows.Media.DoubleCollection
                                {
                                    2, 2
                                };
                            }
                            else
                            {
                                camerObject._shapes[index].ClearValue(Shape.StrokeDashArrayProperty);
                            }

                            // The outline and trajectory are added as a pair for each object in
                            // view.
                            shapesOverlayToDraw.Add(camerObject._shapes[index]);
                            shapesOverlayToDraw.Add(camerObject._trajectory[index]);
                        }
                        else
                        {
                            // Draw Out of Bounds Marker
                            camerObject._outOfBoundsMarker[index].Stroke = System.Windows.Media.Brushes.AntiqueWhite;
                            camerObject._outOfBoundsMarker[index].Fill = new System.Windows.Media.SolidColorBrush
                            {
                                Opacity = 0.5,
                                Color = System.Windows.Media.Color.FromRgb(_colorOOB.R, _colorOOB.G, _colorOOB.B)
                            };

                            camerObject._outOfBoundsMarker[index].HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            camerObject._outOfBoundsMarker[index].VerticalAlignment = System.Windows.VerticalAlignment.Center;

                            camerObject._outOfBoundsMarker[index].Width = BB_W;
                            camerObject._outOfBoundsMarker[index].Height = BB_H;

                            // An out-of-view object gets its marker only when it has at least one
                            // shape point.
                            if (obj.m_shape.Count > 0)
                            {
                                // The angle is measured from the image centre (0.5, 0.5) to the
                                // first shape point in image coordinates, where y grows downward,
                                // and is then normalized into 0..359. For example, (1.0, 0.5)
                                // gives 0 degrees, on the right edge, and (0.5, 1.0) gives 90
                                // degrees, on the bottom edge.
                                double dy = obj.m_shape[0].Value - 0.5;
                                double dx = obj.m_shape[0].Key - 0.5;

                                int degrees = Convert.ToInt32(Math.Atan2(dy, dx) * 180 / Math.PI);

                                if (degrees < 0)
                                {
                                    degrees += 360;
                                }

                                int x1, y1;

                                // Each 90 degree sector maps to one edge of the view. The position
                                // along that edge is linear in the angle, height/90 or width/90
                                // pixels per degree. For example, with height 900 and 330 degrees,
                                // y1 = 900/90*15 = 150 on the right edge.
                                if (degrees > 315 || degrees <= 45)
                                {

                                    // Right edge. The range 316..359 maps to the upper half and
                                    // 0..45 to the lower half. For example, with height 720, 0
                                    // degrees gives y1 = 360.
                                    x1 = width - BB_W;

                                    if (degrees > 315)
                                    {
                                        y1 = Math.Max(Convert.ToInt32((Convert.ToDouble(height) / 90 * Convert.ToDouble(degrees - 315))), 0);
                                    }
                                    else
                                    {
                                        y1 = Math.Max(Convert.ToInt32((Convert.ToDouble(height) / 90 * Convert.ToDouble(degrees + 45))), 0);
                                    }
                                }
                                else if (degrees > 45 && degrees <= 135)
                                {
                                    // Bottom edge, running from right to left as the angle grows.
                                    // With width 1280 and a side of 38, 90 degrees gives x1 = 1280
                                    // - 640 - 19 = 621, which centres the marker.
                                    y1 = height - BB_H;

                                    x1 = Math.Max(width - Convert.ToInt32((Convert.ToDouble(width) / 90 * Convert.ToDouble(degrees - 45))) - BB_W / 2, 0);
                                }
                                else if (degrees > 135 && degrees <= 225)
                                {
                                    // Left edge, running upward as the angle grows. 180 degrees
                                    // gives y1 = height / 2.
                                    x1 = 0;

                                    y1 = Math.Max(height - Convert.ToInt32((Convert.ToDouble(height) / 90 * Convert.ToDouble(degrees - 135))), 0);
                                }
                                else
                                {

                                    // Top edge, running from left to right. 270 degrees gives x1 =
                                    // width / 2 minus half the marker side.
                                    y1 = 0;

                                    x1 = Math.Max(Convert.ToInt32((Convert.ToDouble(width) / 90 * Convert.ToDouble(degrees - 225))) - BB_W / 2, 0);
                                }
                                // The final clamp keeps the whole marker inside the view. For
                                // example, 45 degrees on the right edge gives y1 = 720, which is
                                // clamped to 720 - 38 = 682.
                                y1 = Math.Max(Math.Min(y1, height - BB_H), 0);
                                x1 = Math.Max(Math.Min(x1, width - BB_W), 0);

                                camerObject._outOfBoundsMarker[index].Margin = new System.Windows.Thickness(x1, y1, x1 + BB_W, y1 + BB_H);
                                shapesOverlayToDraw.Add(camerObject._outOfBoundsMarker[index]);
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }

                    index++;
                }
                if (camerObject != null)
                {
                    camerObject._overlayUpdateTime = DateTime.Now;
                }

                // The new list replaces the overlay's previous content, so objects missing from
                // this packet disappear. Viewers without an overlay id are skipped.
                if (_overlayLookupTable.ContainsKey(imageViewerAddOn))
                {
                    imageViewerAddOn.ShapesOverlayUpdate(_overlayLookupTable[imageViewerAddOn], shapesOverlayToDraw);
                }
            }
        }

        /// <summary>
        /// Checks wether point is inside bounding box
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool is_point_inside(Box b1, double x, double y)
        {
            if (x >= b1._x1 && x <= b1._x2 && y >= b1._y1 && y <= b1._y2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the focus point of a polygon.
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        public static PointF GetCentroid(List<PointF> poly)
        {
            float accumulatedArea = 0.0f;
            float centerX = 0.0f;
            float centerY = 0.0f;

            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                float temp = poly[i].X * poly[j].Y - poly[j].X * poly[i].Y;
                accumulatedArea += temp;
                centerX += (poly[i].X + poly[j].X) * temp;
                centerY += (poly[i].Y + poly[j].Y) * temp;
            }

            if (Math.Abs(accumulatedArea) < 1E-7f)
                return PointF.Empty;  // Avoid division by zero

            accumulatedArea *= 3f;
            return new PointF(centerX / accumulatedArea, centerY / accumulatedArea);
        }

        /// <summary>
        /// Has the same signature as DrawOverlay, so Invoke can marshal the call and its three
        /// arguments onto the UI thread.
        /// </summary>
        private delegate void DrawOverlayDelegate(ImageViewerAddOn imageViewerAddOn,
                                    IDictionary<uint, VCDObject> vcdObjects, BIT_CameraObj camerObject);
    }
}
