// Stand-in for the host's SDK (VideoOS.Platform), which no registry serves: only the members the
// plug-in calls, doing the host's plain work. The host program sets the environment, adds the
// configuration and raises what the client would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum EnvironmentType { SmartClient, Administration }

    public enum LoggingLevel { LOG_CLIENT, LOG_VCDDEC }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
        public static readonly Guid Metadata = new Guid("5a0cb1d3-3d5c-4ee8-9a8a-3e2b0a0a4b6f");
    }

    public class FQID
    {
        public Guid Kind { get; set; }
        public Guid ObjectId { get; set; }
    }

    public class Item
    {
        private readonly List<Item> _related = new List<Item>();

        public Item(FQID fqid, string name)
        {
            FQID = fqid;
            Name = name;
        }

        public FQID FQID { get; }
        public string Name { get; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>The related items themselves; the host adds to this list.</summary>
        public List<Item> GetRelated() => _related;
    }

    public class Configuration
    {
        private readonly Dictionary<Guid, Item> _items = new Dictionary<Guid, Item>();

        public static Configuration Instance { get; } = new Configuration();

        public void AddItem(Item item) => _items[item.FQID.ObjectId] = item;

        public Item GetItem(FQID fqid) => _items.TryGetValue(fqid.ObjectId, out Item item) ? item : null;
    }

    public class SecurityAction { }

    public enum ThemeType { Dark, Light }

    public class Theme
    {
        public ThemeType ThemeType { get; set; }
    }

    public delegate void NewImageViewerControlHandler(ImageViewerAddOn imageViewerAddOn);

    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();

        public Theme Theme { get; } = new Theme();

        public event NewImageViewerControlHandler NewImageViewerControlEvent;

        /// <summary>The host announces a new viewer.</summary>
        public void OnNewImageViewerControl(ImageViewerAddOn imageViewerAddOn) => NewImageViewerControlEvent?.Invoke(imageViewerAddOn);

        /// <summary>The host has one thread, so the action runs at once.</summary>
        public void CallOnUiThread(Action action) => action();
    }

    public class EnvironmentManager
    {
        private class Registration
        {
            public MessageReceiver Receiver;
            public MessageIdFilter Filter;
        }

        private readonly List<Registration> _receivers = new List<Registration>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; }
        public bool SmartClientInOfflineMode { get; set; }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = new Registration { Receiver = receiver, Filter = filter };
            lock (_receivers)
                _receivers.Add(registration);
            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (_receivers)
                _receivers.Remove(registration as Registration);
        }

        /// <summary>
        /// Receivers run at once on the calling thread and what they return is dropped, whereas the
        /// real SDK queues a posted message and lets SendMessage wait for and collect the
        /// receivers' replies.
        /// </summary>
        public void SendMessage(Message message) => PostMessage(message, null);

        /// <summary>Delivers the message, with its destination, to every receiver whose filter matches.</summary>
        public void PostMessage(Message message, FQID destination)
        {
            Registration[] receivers;
            lock (_receivers)
                receivers = _receivers.ToArray();
            foreach (Registration registration in receivers)
            {
                if (registration.Filter.MessageId == message.MessageId)
                    registration.Receiver(message, destination, null);
            }
        }

        public void Log(bool error, LoggingLevel level, string message)
        {
            // Lines go to System.Diagnostics.Trace rather than to the host's log file as in the
            // real SDK.
            Trace.WriteLine((error ? "error " : "") + level + ": " + message);
        }
    }

    public abstract class PluginDefinition
    {
        public abstract void Init();
        public abstract void Close();
        public abstract Guid Id { get; }
        public abstract Guid SharedNodeId { get; }
        public abstract string Name { get; }
        public abstract string Manufacturer { get; }
        public abstract string VersionString { get; }
        public abstract Image Icon { get; }
        public abstract bool IncludeInExport { get; }
        public abstract bool UserControlFillEntirePanel { get; }
        public abstract List<string> PluginDefinedMessageIds { get; }
        public abstract List<SecurityAction> SecurityActions { get; set; }
        public abstract List<ItemNode> ItemNodes { get; }
        public abstract List<ViewItemPlugin> ViewItemPlugins { get; }
        public abstract List<OptionsDialogPlugin> OptionsDialogPlugins { get; }
        public abstract List<SidePanelPlugin> SidePanelPlugins { get; }
        public abstract List<WorkSpacePlugin> WorkSpacePlugins { get; }
        public abstract List<ViewItemToolbarPlugin> ViewItemToolbarPlugins { get; }
        public abstract List<BackgroundPlugin> BackgroundPlugins { get; }
        public abstract ExportManager GenerateExportManager(ExportParameters exportParameters);
    }
}

namespace VideoOS.Platform.Admin
{
    public class ItemNode { }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract List<EnvironmentType> TargetEnvironments { get; }
        public abstract void Init();
        public abstract void Close();
    }
}

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class Message
    {
        public Message(string messageId, object data = null)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string ShownWorkSpaceChangedIndication = "SmartClient.ShownWorkSpaceChangedIndication";
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }
    }

    public enum SmartClientMessageDataType { Warning }

    public class SmartClientMessageData
    {
        public object MessageId { get; set; }
        public string Message { get; set; }
        public bool IsClosable { get; set; }
        public SmartClientMessageDataType MessageType { get; set; }
    }
}
