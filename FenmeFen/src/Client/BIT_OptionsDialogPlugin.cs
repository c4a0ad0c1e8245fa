/*
 * Keeps the plugin's enabled flag and eight color settings as named plugin properties and exposes
 * them to other code through static properties. The constructor loads the properties and reads
 * them into the statics. GenerateUserControl copies the statics into a new options control,
 * SaveChanges copies the control's values back and marks them pending, and Close or the finalizer
 * writes them out through DumpProperties. SaveChanges works only after GenerateUserControl,
 * because it reads the control stored by that call. Since the values are static, every instance
 * reads and overwrites the same settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace FenmeFen.Client
{
    internal class BIT_OptionsDialogPlugin : OptionsDialogPlugin
    {
        /// <summary>
        /// These are the keys the values are saved under; after renaming a key, values saved under
        /// the old name are no longer read.
        /// </summary>
        private const string propEnabled = "FenmeFen.propEnabled";

        private const string propColorRegularObject = "FenmeFen.propColorRegularObject";
        private const string propColorAlarmObject = "FenmeFen.propColorAlarmObject";
        private const string propColorThermalObject = "FenmeFen.propColorThermalObject";
        private const string propColorThermalAlarmObject = "FenmeFen.propColorThermalAlarmObject";
        private const string propColorObjectTrace = "FenmeFen.propColorObjectTrace";
        private const string propColorFireObject = "FenmeFen.propColorFireObject";
        private const string propColorSmokeObject = "FenmeFen.propColorSmokeObject";
        private const string propColorOOB = "FenmeFen.propColorOOB";
        
        /// <summary>
        /// Colors are held as HTML color strings made by ColorTranslator.ToHtml, and a named color
        /// becomes its name, so Color.Red is stored as "Red".
        /// </summary>
        internal static bool EnablePlugin { get; set; }
        internal static string ColorRegularObject { get; set; }
        internal static string ColorAlarmObject { get; set; }
        internal static string ColorThermalObject { get; set; }
        internal static string ColorThermalAlarmObject { get; set; }
        internal static string ColorObjectTrace { get; set; }
        internal static string ColorSmokeObject { get; set; }
        internal static string ColorFireObject { get; set; }
        internal static string ColorOutOfBounds { get; set; }

        /// <summary>
        /// These defaults are used when no regular-object color has been saved yet.
        /// </summary>
        internal static Color defaultAlarmObjectColor = Color.Red;
        internal static Color defaultFireObjectColor = Color.Tomato;
        internal static Color defaultNormalObjectColor = Color.Wheat;
        internal static Color defaultObjectTrajectoryColor = Color.Green;
        internal static Color defaultSmokeObjectColor = Color.OrangeRed;
        internal static Color defaultThermalAlarmColor = Color.Orange;
        internal static Color defaultThermalObjectColor = Color.DarkOrange;
        internal static Color defaultOOBColor = Color.CornflowerBlue;

        private BIT_OptionsUserControl _userControl = null;
        /// <summary>
        /// _propertiesAvailable becomes false only when the OS check fails, and then DumpProperties
        /// writes nothing. _changesPending stays true from SaveChanges until the next
        /// DumpProperties.
        /// </summary>
        private bool _propertiesAvailable = true;
        private bool _changesPending = false;

        /// <summary>
        /// The settings are also written when the object is collected, but only values changed in
        /// SaveChanges that no Close has written yet. A failure here must not end the process.
        /// </summary>
        ~BIT_OptionsDialogPlugin()
        {
            if (_changesPending)
            {
                try
                {
                    DumpProperties();
                }
                catch
                {
                    // do nothing
                }
            }
            _userControl = null;
        }

        public BIT_OptionsDialogPlugin()
            : base()
        {
            // Lets check the OS for Windows 8 or higher

            Version env = Environment.OSVersion.Version;
            // Major plus Minor/10 forms one number: version 6.1 gives 6 + 0.1 = 6.1, which is
            // below 6.2, so the plugin is disabled, while 6.2 passes. Converting Minor to double
            // matters, because integer division 2/10 would give 0 and make 6.2 fail the check.
            if ((env.Major + Convert.ToDouble(env.Minor) / 10) < 6.2)
            {
                // Builds a closable warning that names this plugin and sends it as the Smart
                // Client message command.
                SmartClientMessageData data = new SmartClientMessageData();
                data.MessageId = new object();
                data.Message = Name + " disabled - OS needs to be Windows 8 or above.";
                data.IsClosable = true;
                data.MessageType = SmartClientMessageDataType.Warning;

                VideoOS.Platform.Messaging.Message message = new VideoOS.Platform.Messaging.Message("SmartClient.SmartClientMessageCommand", data);
                EnvironmentManager.Instance.SendMessage(message);

                // After this early return nothing is loaded, so the statics keep their previous
                // values, which are false and null on first use. They are never written back.
                _propertiesAvailable = false;
                return;
            }

            // In offline mode LoadProperties is skipped, so the reads below run without a load
            // first.
            if (!EnvironmentManager.Instance.SmartClientInOfflineMode)
            {
                base.LoadProperties(true);
            }
            try
            {
                // A missing key gives true. Convert.ToBoolean accepts "True" or "False" in any
                // letter case, and any other text throws, which the catch also turns into true.
                String str = base.GetProperty(propEnabled);
                if (null == str)
                {
                    EnablePlugin = true;
                }
                else
                {
                    EnablePlugin = Convert.ToBoolean(str);
                }
            }
            catch
            {
                EnablePlugin = true;
            }

            // If an exception is thrown, the colors assigned before it keep their new values and
            // the rest keep their previous static values.
            try
            {
                // The regular-object key alone decides the path: when it is missing, all eight
                // colors get their defaults; otherwise all eight are read from their keys.
                if (null == base.GetProperty(propColorRegularObject))
                {
                    ColorRegularObject = ColorTranslator.ToHtml(defaultNormalObjectColor);
                    ColorAlarmObject = ColorTranslator.ToHtml(defaultAlarmObjectColor);
                    ColorFireObject = ColorTranslator.ToHtml(defaultFireObjectColor);
                    ColorObjectTrace = ColorTranslator.ToHtml(defaultObjectTrajectoryColor);
                    ColorSmokeObject = ColorTranslator.ToHtml(defaultSmokeObjectColor);
                    ColorThermalAlarmObject = ColorTranslator.ToHtml(defaultThermalAlarmColor);
                    ColorThermalObject = ColorTranslator.ToHtml(defaultThermalObjectColor);
                    ColorOutOfBounds = ColorTranslator.ToHtml(defaultOOBColor);
                }
                else
                {
                    ColorRegularObject = base.GetProperty(propColorRegularObject);
                    ColorAlarmObject = base.GetProperty(propColorAlarmObject);
                    ColorFireObject = base.GetProperty(propColorFireObject);
                    ColorObjectTrace = base.GetProperty(propColorObjectTrace);
                    ColorSmokeObject = base.GetProperty(propColorSmokeObject);
                    ColorThermalAlarmObject = base.GetProperty(propColorThermalAlarmObject);
                    ColorThermalObject = base.GetProperty(propColorThermalObject);
                    ColorOutOfBounds = base.GetProperty(propColorOOB);
                }
            }
            catch
            {
                // do nothing
            }
        }

        #region VideoOS.Platform.Admin.OptionDialogPlugin Overrides

        public override OptionsDialogUserControl GenerateUserControl()
        {
            // The control is kept in _userControl so that SaveChanges can read the edited values
            // back.
            _userControl = new BIT_OptionsUserControl();
            _userControl.EnablePlugin = EnablePlugin;
            // ColorRegularObject is still null when the constructor returned at the OS check or
            // threw before setting it, and then the control fills in its own defaults.
            if (null == ColorRegularObject)
            {
                _userControl.DefaultColors();
            }
            else
            {
                _userControl.ColorAlarmObject = ColorAlarmObject;
                _userControl.ColorFireObject = ColorFireObject;
                _userControl.ColorObjectTrajectory = ColorObjectTrace;
                _userControl.ColorRegularObject = ColorRegularObject;
                _userControl.ColorSmokeObject = ColorSmokeObject;
                _userControl.ColorThermalAlarmObject = ColorThermalAlarmObject;
                _userControl.ColorThermalObject = ColorThermalObject;
                _userControl.ColorOutOfBounds = ColorOutOfBounds;
            }
            return _userControl;
        }

        public void Export(string xmlPath)
        {
        }

        public override void Close()
        {
            // Each time the dialog closes, the current static values are written, which also
            // clears _changesPending so the finalizer skips a second write.
            DumpProperties();
            _userControl = null;
        }

        /// <summary>
        /// Every value is set before SaveProperties runs, so all keys are persisted together.
        /// Nothing is written when the properties were never loaded.
        /// </summary>
        private void DumpProperties()
        {
            if (!_propertiesAvailable)
            {
                return;
            }
            // bool.ToString gives "True" or "False", which Convert.ToBoolean in the constructor
            // parses back.
            base.SetProperty(propEnabled, EnablePlugin.ToString());

            base.SetProperty(propColorRegularObject, ColorRegularObject);
            base.SetProperty(propColorAlarmObject, ColorAlarmObject);
            base.SetProperty(propColorFireObject, ColorFireObject);
            base.SetProperty(propColorObjectTrace, ColorObjectTrace);
            base.SetProperty(propColorSmokeObject, ColorSmokeObject);
            base.SetProperty(propColorThermalAlarmObject, ColorThermalAlarmObject);
            base.SetProperty(propColorThermalObject, ColorThermalObject);
            base.SetProperty(propColorOOB, ColorOutOfBounds);
            base.SaveProperties(true);
            _changesPending = false;
        }

        public override Guid Id
        {
            // Each call builds a new Guid object, but its value is the same every time.
            get { return new Guid("36A69E0D-D7B2-423A-9384-5911C754CD25"); }
        }

        public override void Init()
        {
        }

        public override string Name
        {
            // This name also appears in the OS warning text built by the constructor.
            get { return "PelteNix"; }
        }

        public override bool SaveChanges()
        {
            // When no control has been generated, nothing is copied, yet the method still returns
            // true.
            if (null != _userControl)
            {
                EnablePlugin = _userControl.EnablePlugin;
                ColorAlarmObject = _userControl.ColorAlarmObject;
                ColorFireObject = _userControl.ColorFireObject;
                ColorObjectTrace = _userControl.ColorObjectTrajectory;
                ColorRegularObject = _userControl.ColorRegularObject;
                ColorSmokeObject = _userControl.ColorSmokeObject;
                ColorThermalAlarmObject = _userControl.ColorThermalAlarmObject;
                ColorThermalObject = _userControl.ColorThermalObject;
                ColorOutOfBounds = _userControl.ColorOutOfBounds;
                _changesPending = true;
            }
            // Dropping the control turns any further SaveChanges into a no-op until
            // GenerateUserControl runs again.
            _userControl = null;
            return true;
        }
        #endregion // VideoOS OptionsDialogPlugin Overrides
    }
}
