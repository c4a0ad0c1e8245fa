/*
 * Registers the plugin with the VideoOS platform by supplying fixed identity values, two icons and
 * the lists of sub-plugins that the platform reads through the overridden properties. Init fills
 * those lists according to the environment: it adds a toolbar plugin and a background plugin only
 * inside the Smart Client, and an options dialog plugin in every environment. Close empties most
 * of the lists again. The icons are loaded once per process in the static constructor, which
 * prefers embedded resources and falls back to compiled ones. The toolbar and side panel lists are
 * static, so every instance of the definition shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Messaging;
using SolreNia;
using FenmeFen.Background;
using FenmeFen.Client;
using FenmeFen.Logger;

namespace FenmeFen
{
    /// <summary>
    /// This is the single source of the version text that VersionString reports.
    /// </summary>
    internal class VersionInfo
    {
        public const string VersionInfoString = "1.0.11.2139";
    }

    public class BCA_Definition : PluginDefinition
    {
        public static readonly int MAX_CONCURRENT_OBJECTS = 20;

        /// <summary>
        /// The static constructor fills both images before any instance exists or any static member
        /// is read, so the TreeNodeImage and Icon getters never see them unset.
        /// </summary>
        private static Image _treeNodeImage;
        private static Image _topTreeNodeImage;

        #region Plugin Unique IDs

        /// <summary>
        /// Plugin group
        /// </summary>
        internal static Guid FenmeFenPluginId = new Guid("8882a72b-4005-4d22-973a-df45aa37ef53");

        /// <summary>
        /// Kind of the plugin
        /// </summary>
        internal static Guid FenmeFenKind = new Guid("55a1541e-445b-4841-bfa3-e7b3ede64c37");

        /// <summary>
        /// Side panel
        /// </summary>
        internal static Guid FenmeFenSidePanel = new Guid("59fdc3e8-9b87-4816-979c-382a9a78e1fb");

        /// <summary>
        /// View item plugin
        /// </summary>
        internal static Guid FenmeFenViewItemPlugin = new Guid("76f1f4d3-2305-4db3-8d82-4b705561cb1e");

        /// <summary>
        /// Options dialog
        /// </summary>
        internal static Guid FenmeFenOptionsDialog = new Guid("02159da5-1364-455c-ac14-eece81aa0b81");

        /// <summary>
        /// Background plug in
        /// </summary>
        internal static Guid FenmeFenBackgroundPlugin = new Guid("de5227bf-be9e-4e78-9765-be0977f20042");

        /// <summary>
        /// View item toolbar
        /// </summary>
        internal static Guid FenmeFenViewItemToolbarId = new Guid("fc984ba8-839a-4fed-b62b-5518c2f7a8f3");

        #endregion Plug in Unique IDs
        #region MessageIds for Communication between plugins

        /// <summary>
        /// These message ids are plain strings for messages between plugins, so a sender and a
        /// receiver match only when the text is identical.
        /// </summary>
        internal static string SetViewItemBackgroundColor = "FenmeFen.SetViewItemBackgroundColor";

        internal static string ViewItemBackgroundColorChanged = "FenmeFen.ViewItemBackgroundColorChanged";
        #endregion MessageIds for Communication between plugins

        /// <summary>
        /// These instance lists are handed to the platform by reference through the properties
        /// below, so changes made later through Init or Close show up in those same lists.
        /// </summary>
        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
        private List<OptionsDialogPlugin> _optionsDialogPlugins = new List<OptionsDialogPlugin>();
        private List<ViewItemPlugin> _viewItemPlugin = new List<ViewItemPlugin>();
        private List<ItemNode> _itemNodes = new List<ItemNode>();
        private List<string> _messageIdStrings = new List<string>();
        private List<SecurityAction> _securityActions = new List<SecurityAction>();
        private List<WorkSpacePlugin> _workSpacePlugins = new List<WorkSpacePlugin>();
        /// <summary>
        /// Because these two lists are static, they are shared across all instances and outlive any
        /// one of them. Close clears the side panel list but leaves the toolbar list as it is.
        /// </summary>
        public static List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
        public static List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();

        static BCA_Definition()
        {

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string nameSpace = myAssembly.GetName().Name;

            // Manifest resource names are the assembly name followed by the folder path in dots,
            // for example "FenmeFen.Resources.Ixdalin_IntelligentTracker_16.png".
            Stream treeNodeStream = myAssembly.GetManifestResourceStream(nameSpace + ".Resources.Ixdalin_IntelligentTracker_16.png");
            // When the embedded resource is missing, the stream is null and the image comes from
            // the compiled Properties.Resources instead, so an icon exists either way.
            if (treeNodeStream != null)
            {
                // The stream is left open, because Image.FromStream needs it to stay open for as
                // long as the image is in use.
                _treeNodeImage = Image.FromStream(treeNodeStream);
            }
            else
            {
                _treeNodeImage = new Bitmap(FenmeFen.Properties.Resources.Ixdalin_IntelligentTracker_16);
            }

            // The top node icon uses the same lookup and fallback, and Icon returns it.
            Stream topNodeStream = myAssembly.GetManifestResourceStream(nameSpace + @".Resources.Ixdalin_TopNode_16.png");
            if (topNodeStream != null)
                _topTreeNodeImage = Image.FromStream(topNodeStream);
            else
                _topTreeNodeImage = new Bitmap(FenmeFen.Properties.Resources.Ixdalin_TopNode_16);
        }


        internal static System.Drawing.Image TreeNodeImage
        {
            get
            {
                return _treeNodeImage;
            }
        }



        /// <summary>
        /// A plain data holder for an enabled flag and a camera FQID, with no behavior of its own.
        /// </summary>
        public class ToolBarMessageData
        {
            public bool isEnabled { get; set; }
            public FQID CameraFQID { get; set; }
        }

        public override void Init()
        {
            // The toolbar and background plugins are created only in the Smart Client, while the
            // options dialog plugin is added in every environment.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                // The toolbar list is static and Close never clears it, so this count check stops
                // a repeated Init from adding a second toolbar plugin.
                if (_viewItemToolbarPlugins.Count == 0)
                    _viewItemToolbarPlugins.Add(new BIT_ViewItemToolbarPlugin());
                // Close clears the background list, so each Init that follows a Close starts it
                // again with one new background plugin.
                _backgroundPlugins.Add(new BIT_Background());
            }
            _optionsDialogPlugins.Add(new BIT_OptionsDialogPlugin());
        }


        public override void Close()
        {
            // This clears the instance lists and the static side panel list. The toolbar list
            // stays filled, which the count check in Init depends on.
            _itemNodes.Clear();
            _sidePanelPlugins.Clear();
            _optionsDialogPlugins.Clear();
            _backgroundPlugins.Clear();
            _workSpacePlugins.Clear();
        }

        public override List<string> PluginDefinedMessageIds
        {
            get { return _messageIdStrings; }
        }

        public override List<SecurityAction> SecurityActions
        {
            get { return _securityActions; }
            // The setter throws away any list assigned to it, so the getter keeps returning the
            // same list.
            set { }
        }

        public override Guid Id
        {
            get { return FenmeFenPluginId; }
        }

        /// <summary>
        /// Grouped under another plugins node by naming the other plugin's MainPluginId in the SharedNodeId property.
        /// </summary>
        public override Guid SharedNodeId
        {
            get { return IxdalinCommons.IxdalinTopNode; }
        }

        public override bool IncludeInExport
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Ixdalin MIP Plugins"; }
        }

        public override string Manufacturer
        {
            get { return "Ixdalin Security Systems B.V."; }
        }

        public override string VersionString
        {
            get { return VersionInfo.VersionInfoString; }
        }

        /// <summary>
        /// Icon uses the top node image, and TreeNodeImage exposes the other embedded icon.
        /// </summary>
        public override Image Icon
        {
            get { return _topTreeNodeImage; }
        }

        public override List<ItemNode> ItemNodes
        {
            get { return _itemNodes; }
        }

        public override bool UserControlFillEntirePanel
        {
            get { return false; }
        }

        public override List<ViewItemPlugin> ViewItemPlugins
        {
            get { return _viewItemPlugin; }
        }

        public override List<OptionsDialogPlugin> OptionsDialogPlugins
        {
            get { return _optionsDialogPlugins; }
        }

        public override List<SidePanelPlugin> SidePanelPlugins
        {
            get { return _sidePanelPlugins; }
        }

        public override List<WorkSpacePlugin> WorkSpacePlugins
        {
            get
            {
                return _workSpacePlugins;
            }
        }

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get
            {
                return _viewItemToolbarPlugins;
            }
        }

        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }

        /// <summary>
        /// Each call builds a new export manager and hands it the parameters unchanged.
        /// </summary>
        public override ExportManager GenerateExportManager(ExportParameters exportParameters)
        {
            return new BIT_ExportManager(exportParameters);
        }
    }

}
