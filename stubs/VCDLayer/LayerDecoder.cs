// Stand-in for the native VCD layer decoder that the decoder library wrapped, which cannot be had
// here. It reads a plain text layout instead of the binary VCD layers: UTF-8, one record a line,
// fields split by spaces, blank lines skipped:
//   DOME <NA|OFF|ON> <UNDETERMINED|OFF|AUTO|CLICK> <trackedObjectId>
//   OBJECT <id> <class> <flags> <speed> <left> <top> <right> <bottom> <shape> <trajectory>
//   DELETE <id>
//   EVENT <ruleNumber> <alarmCode> <objectId> <rule name, rest of line>
//   COUNTER <id> <value> <type> <name, rest of line>
// flags: any of T tracked, H thermal, V in view, A alarming, or -; points: x,y;x,y;... or -.
// It keeps no decoder state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace VCDLayer
{
    public abstract class LayerRecord { }

    public class DomeRecord : LayerRecord
    {
        /// <summary>Index in NA, OFF, ON.</summary>
        public int DomeStatus;
        /// <summary>Index in UNDETERMINED, OFF, AUTO, CLICK.</summary>
        public int TrackerMode;
        public uint TrackedObjectId;
    }

    public class ObjectRecord : LayerRecord
    {
        public uint Id;
        public string Class;
        public bool IsTracked, IsThermal, IsInView, IsAlarming;
        public double Speed, Left, Top, Right, Bottom;
        public List<KeyValuePair<double, double>> Shape, Trajectory;
    }

    public class DeleteRecord : LayerRecord
    {
        public uint Id;
    }

    public class EventRecord : LayerRecord
    {
        public uint RuleNumber, AlarmCode, ObjectId;
        public string RuleName;
    }

    public class CounterRecord : LayerRecord
    {
        public byte Id;
        public uint Value;
        public string Type, Name;
    }

    public static class LayerDecoder
    {
        private static readonly string[] DomeStates = { "NA", "OFF", "ON" };
        private static readonly string[] TrackerModes = { "UNDETERMINED", "OFF", "AUTO", "CLICK" };

        /// <summary>
        /// Returns the packet's records in order; throws FormatException naming the first line it
        /// cannot read.
        /// </summary>
        public static List<LayerRecord> Decode(byte[] data)
        {
            var records = new List<LayerRecord>();
            string[] lines = Encoding.UTF8.GetString(data).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                    continue;
                try
                {
                    records.Add(Record(line));
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    throw new FormatException("line " + (i + 1) + ": " + e.Message + " in \"" + line + "\"", e);
                }
            }
            return records;
        }

        private static LayerRecord Record(string line)
        {
            string[] f = line.Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
            switch (f[0])
            {
                case "DOME":
                    Fields(f, 4);
                    return new DomeRecord { DomeStatus = IndexOf(DomeStates, f[1]), TrackerMode = IndexOf(TrackerModes, f[2]), TrackedObjectId = Number(f[3]) };
                case "DELETE":
                    Fields(f, 2);
                    return new DeleteRecord { Id = Number(f[1]) };
                case "EVENT":
                    Fields(f, 5);
                    return new EventRecord { RuleNumber = Number(f[1]), AlarmCode = Number(f[2]), ObjectId = Number(f[3]), RuleName = f[4] };
                case "COUNTER":
                    Fields(f, 5);
                    return new CounterRecord { Id = byte.Parse(f[1], CultureInfo.InvariantCulture), Value = Number(f[2]), Type = f[3], Name = f[4] };
                case "OBJECT":
                    f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Fields(f, 11);
                    string flags = f[3] == "-" ? "" : f[3];
                    if (flags.Trim('T', 'H', 'V', 'A').Length != 0)
                        throw new FormatException("unknown flag");
                    return new ObjectRecord
                    {
                        Id = Number(f[1]),
                        Class = f[2],
                        IsTracked = flags.Contains("T"),
                        IsThermal = flags.Contains("H"),
                        IsInView = flags.Contains("V"),
                        IsAlarming = flags.Contains("A"),
                        Speed = Real(f[4]),
                        Left = Real(f[5]),
                        Top = Real(f[6]),
                        Right = Real(f[7]),
                        Bottom = Real(f[8]),
                        Shape = Points(f[9]),
                        Trajectory = Points(f[10])
                    };
            }
            throw new FormatException("unknown record");
        }

        private static void Fields(string[] f, int count)
        {
            if (f.Length != count)
                throw new FormatException("wrong number of fields");
        }

        private static int IndexOf(string[] names, string name)
        {
            int index = Array.IndexOf(names, name);
            if (index < 0)
                throw new FormatException("unknown state");
            return index;
        }

        private static uint Number(string text) => uint.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);

        private static double Real(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static List<KeyValuePair<double, double>> Points(string text)
        {
            var points = new List<KeyValuePair<double, double>>();
            if (text == "-")
                return points;
            foreach (string point in text.Split(';'))
            {
                string[] xy = point.Split(',');
                Fields(xy, 2);
                points.Add(new KeyValuePair<double, double>(Real(xy[0]), Real(xy[1])));
            }
            return points;
        }
    }
}
