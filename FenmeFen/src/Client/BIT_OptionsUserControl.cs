/*
 * Shows an options page with an enable check box and eight clickable colour swatches, one row
 * each, and exposes every swatch's colour as HTML colour text. Clicking a swatch opens a colour
 * dialog seeded with its current colour and stores the choice as the swatch's back colour, which
 * the string properties read and write. DefaultColors resets the swatches to the defaults held by
 * BIT_OptionsDialogPlugin. The check box must be added before the first swatch, because AddSwatch
 * places each row from the current control count.
 */
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform.Client;

namespace FenmeFen.Client
{
    /// <summary>
    /// The options page: the enable flag and the overlay colours as HTML colour strings, each shown
    /// as a labelled swatch that a colour dialog changes.
    /// </summary>
    internal class BIT_OptionsUserControl : OptionsDialogUserControl
    {
        private readonly CheckBox _enablePlugin = new CheckBox { Text = "Enable the overlay", AutoSize = true, Location = new Point(12, 12) };
        private readonly Panel _regularObject;
        private readonly Panel _alarmObject;
        private readonly Panel _thermalObject;
        private readonly Panel _thermalAlarmObject;
        private readonly Panel _objectTrajectory;
        private readonly Panel _fireObject;
        private readonly Panel _smokeObject;
        private readonly Panel _outOfBounds;

        public BIT_OptionsUserControl()
        {
            Controls.Add(_enablePlugin);
            _regularObject = AddSwatch("Regular object");
            _alarmObject = AddSwatch("Alarm object");
            _thermalObject = AddSwatch("Thermal object");
            _thermalAlarmObject = AddSwatch("Thermal alarm object");
            _objectTrajectory = AddSwatch("Object trajectory");
            _fireObject = AddSwatch("Fire object");
            _smokeObject = AddSwatch("Smoke object");
            _outOfBounds = AddSwatch("Out of view marker");
            Size = new Size(280, 290);
        }

        /// <summary>
        /// Adds a label and a swatch panel as one row and returns the panel so the constructor can
        /// keep it in its field.
        /// </summary>
        private Panel AddSwatch(string text)
        {
            // Controls holds the check box plus a label and panel per earlier row, so integer
            // division by 2 counts the earlier rows: the first row sees Count 1, giving 0 and top
            // 44; the second sees 3, giving 1 and top 74; the eighth sees 15, giving 7 and top
            // 254, which ends at 276 inside the 290-pixel height.
            int top = 44 + 30 * (Controls.Count / 2);
            var swatch = new Panel { Location = new Point(180, top), Size = new Size(40, 22), BorderStyle = BorderStyle.FixedSingle, Cursor = Cursors.Hand };
            // The handler captures its own panel, so each swatch's dialog changes only that
            // swatch.
            swatch.Click += (sender, e) =>
            {
                using (var dialog = new ColorDialog { Color = swatch.BackColor })
                {
                    // Cancelling the dialog keeps the swatch's previous colour.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        swatch.BackColor = dialog.Color;
                }
            };
            Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(12, top + 3) });
            Controls.Add(swatch);
            return swatch;
        }

        /// <summary>
        /// ToHtml drops alpha and gives a name rather than #RRGGBB for named and system colours, so
        /// the text read back need not match the text that was set.
        /// </summary>
        private static string Html(Panel swatch) => ColorTranslator.ToHtml(swatch.BackColor);

        public bool EnablePlugin { get => _enablePlugin.Checked; set => _enablePlugin.Checked = value; }
        /// <summary>
        /// Each setter throws when ColorTranslator.FromHtml cannot parse the text, leaving that
        /// swatch unchanged.
        /// </summary>
        public string ColorRegularObject { get => Html(_regularObject); set => _regularObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorAlarmObject { get => Html(_alarmObject); set => _alarmObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorThermalObject { get => Html(_thermalObject); set => _thermalObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorThermalAlarmObject { get => Html(_thermalAlarmObject); set => _thermalAlarmObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorObjectTrajectory { get => Html(_objectTrajectory); set => _objectTrajectory.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorFireObject { get => Html(_fireObject); set => _fireObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorSmokeObject { get => Html(_smokeObject); set => _smokeObject.BackColor = ColorTranslator.FromHtml(value); }
        public string ColorOutOfBounds { get => Html(_outOfBounds); set => _outOfBounds.BackColor = ColorTranslator.FromHtml(value); }

        /// <summary>
        /// Resets only the colours; the enable check box keeps its state.
        /// </summary>
        public void DefaultColors()
        {
            _regularObject.BackColor = BIT_OptionsDialogPlugin.defaultNormalObjectColor;
            _alarmObject.BackColor = BIT_OptionsDialogPlugin.defaultAlarmObjectColor;
            _thermalObject.BackColor = BIT_OptionsDialogPlugin.defaultThermalObjectColor;
            _thermalAlarmObject.BackColor = BIT_OptionsDialogPlugin.defaultThermalAlarmColor;
            _objectTrajectory.BackColor = BIT_OptionsDialogPlugin.defaultObjectTrajectoryColor;
            _fireObject.BackColor = BIT_OptionsDialogPlugin.defaultFireObjectColor;
            _smokeObject.BackColor = BIT_OptionsDialogPlugin.defaultSmokeObjectColor;
            _outOfBounds.BackColor = BIT_OptionsDialogPlugin.defaultOOBColor;
        }
    }
}
