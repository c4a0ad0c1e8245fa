/*
 * Adds a tracker button to camera view items: the plug-in makes a fresh instance per view item,
 * and each instance learns its camera's FQID and enabled state from "BIT.ToolBar" messages. Each
 * click moves the tracker mode one step and passes it, with the FQID from the last matching
 * message, to BIT_Background.setTrackerStateBasedOnFQID. Init registers the message receiver, so
 * messages sent earlier are missed, and Close unregisters it.
 */
using System;
using FenmeFen.Background;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace FenmeFen.Client
{
    /// <summary>
    /// The tracker-mode button on camera view items.
    /// </summary>
    internal class BIT_ViewItemToolbarPlugin : ViewItemToolbarPlugin
    {
        public override Guid Id => BCA_Definition.FenmeFenViewItemToolbarId;

        public override string Name => "PelteNix";

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Each call builds a new instance; instances share no state and take their camera only
        /// from their own view item and messages.
        /// </summary>
        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            return new BIT_ViewItemToolbarPluginInstance();
        }
    }

    /// <summary>
    /// One button per camera view item. It stays disabled until a "BIT.ToolBar" message for its
    /// camera enables it; each click moves the camera's tracker to the next of AUTO, CLICK, OFF.
    /// </summary>
    internal class BIT_ViewItemToolbarPluginInstance : ViewItemToolbarPluginInstance
    {
        private string _cameraId;
        private FQID _cameraFQID;
        private object _toolBarReceiver;
        /// <summary>
        /// Starting at NOT_INITIALIZED makes the first click fall to the last branch of Activate
        /// and select AUTO.
        /// </summary>
        private iTrackerState _trackerState = iTrackerState.NOT_INITIALIZED;

        public override void Init(Item viewItemInstance, Item window)
        {
            // When the view item has no CameraId, _cameraId stays null, no message's ObjectId text
            // can equal it, and the button stays disabled.
            viewItemInstance.Properties.TryGetValue("CameraId", out _cameraId);
            Title = "Tracker";
            Tooltip = "Tracker mode: auto, click or off";
            Enabled = false;
            _toolBarReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(ToolBarMessageHandler),
                new MessageIdFilter("BIT.ToolBar"));
        }

        private object ToolBarMessageHandler(Message message, FQID destination, FQID source)
        {
            BCA_Definition.ToolBarMessageData data = message.Data as BCA_Definition.ToolBarMessageData;
            // Messages for other cameras are ignored, so one broadcast message can reach every
            // view's button.
            if (data != null && data.CameraFQID != null && data.CameraFQID.ObjectId.ToString() == _cameraId)
            {
                _cameraFQID = data.CameraFQID;
                // A later message for the same camera can disable the button again.
                Enabled = data.isEnabled;
            }
            return null;
        }

        /// <summary>
        /// Cycles NOT_INITIALIZED or OFF to AUTO, AUTO to CLICK, CLICK to OFF, switching the icon
        /// with the state.
        /// </summary>
        public override void Activate()
        {
            if (_trackerState == iTrackerState.AUTO)
            {
                _trackerState = iTrackerState.CLICK;
                Icon = Properties.Resources.click;
            }
            else if (_trackerState == iTrackerState.CLICK)
            {
                _trackerState = iTrackerState.OFF;
                Icon = Properties.Resources.off;
            }
            else
            {
                _trackerState = iTrackerState.AUTO;
                Icon = Properties.Resources.auto;
            }
            BIT_Background.setTrackerStateBasedOnFQID(_trackerState, _cameraFQID);
        }

        public override void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_toolBarReceiver);
        }
    }
}
