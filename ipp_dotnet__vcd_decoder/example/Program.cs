/*
 * Runs a single CVCDDecoder over every packet file named on the command line, so objects and
 * counters carry over from file to file until a packet deletes or replaces them. After each file
 * it prints the dome status, tracker mode, tracked object and the decoder's objects, events and
 * counters.
 */
using System;
using System.IO;
using ipp_dotnet__vcd_decoder;

namespace vcd_decoder_example
{
    /// <summary>
    /// Decodes the packet files named on the command line, in order, with one decoder, and prints
    /// its state after each.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // No arguments prints the usage and exits with 1.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: vcd_decoder_example <packet file> ...");
                return 1;
            }
            using (var decoder = new CVCDDecoder())
            {
                foreach (string path in args)
                {
                    Console.WriteLine("== " + path);
                    // A packet the decoder rejects leaves its state unchanged, so the next file
                    // builds on the state from earlier files; a missing file makes
                    // File.ReadAllBytes throw out of Main.
                    if (!decoder.decodePacket(File.ReadAllBytes(path)))
                    {
                        Console.WriteLine("error: " + decoder.lastError());
                        continue;
                    }
                    Console.WriteLine("dome " + decoder.getDomeStatus() + ", tracker " + decoder.getAutoTrackerMode() + ", tracked object " + decoder.trackedObject());
                    foreach (VCDObject o in decoder.getObjects().Values)
                    {
                        // One letter per set flag, in the order T, H, V, A; a tracked, alarming
                        // object shows "TA", and an object with no flags set shows "[]".
                        string flags = (o.m_isTracked ? "T" : "") + (o.m_isThermal ? "H" : "") + (o.m_isInView ? "V" : "") + (o.m_isAlarming ? "A" : "");
                        Console.WriteLine($"object {o.m_objectId} {o.m_class} [{flags}] box {o.m_bbLeft},{o.m_bbTop} - {o.m_bbRight},{o.m_bbBottom} shape {o.getShape().Count} trajectory {o.getTrajectory().Count}");
                    }
                    foreach (VCDEvent e in decoder.getEvents())
                        Console.WriteLine($"event rule {e.m_ruleNumber} \"{e.m_ruleName}\" {e.m_ruleType} object {e.m_Object}");
                    foreach (VCDCounter c in decoder.getCounters().Values)
                        Console.WriteLine($"counter {c.m_id} \"{c.m_name}\" {c.m_type} = {c.m_value}");
                }
            }
            // Returns 0 even when some packets failed to decode.
            return 0;
        }
    }
}
