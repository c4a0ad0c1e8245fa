/*
 * Drives the decoder with text packets in the stub layer format and checks the state it keeps
 * between packets. Objects are kept by id and come back in id order. A later record updates a kept
 * object in place, and a delete removes one. A packet that cannot be read is rejected whole, with
 * an error naming its line. Events are replaced by each packet, while counters raise a flag until
 * reset, and Dispose empties everything. Each test builds its own decoder.
 */
using System.Linq;
using System.Text;
using ipp_dotnet__vcd_decoder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenmeFen.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// The DOME line gives dome on, click mode and tracked object 7. Object 9 comes first with
        /// only the in-view flag, three shape points and no trajectory (-). The blank line must be
        /// skipped, and object 7 carries all four flags.
        /// </summary>
        private const string TwoObjects =
            "DOME ON CLICK 7\n" +
            "OBJECT 9 Vehicle V 4.5 0.5 0.25 0.75 0.5 0.5,0.25;0.75,0.25;0.75,0.5 -\n" +
            "\n" +
            "OBJECT 7 Person THVA 1.25 0.1 0.2 0.3 0.4 0.1,0.2;0.3,0.4 0.05,0.1;0.1,0.2\n";

        /// <summary>
        /// The bool from decodePacket is read as success; the failure cases below expect false.
        /// </summary>
        private static bool Decode(CVCDDecoder decoder, string packet) => decoder.decodePacket(Encoding.UTF8.GetBytes(packet));

        [Fact]
        public void PacketWithTwoObjectsComesBackInIdOrderWithTheDomeState()
        {
            var decoder = new CVCDDecoder();
            Assert.True(Decode(decoder, TwoObjects));

            Assert.Equal(EVCD_DomeStatus.e_dome_on, decoder.getDomeStatus());
            Assert.Equal(EVCD_TrackerState.e_autotracking_click_mode, decoder.getAutoTrackerMode());
            Assert.Equal(7u, decoder.trackedObject());
            // Keys come back 7 then 9 although the packet lists 9 first, so objects are held in id
            // order.
            Assert.Equal(new uint[] { 7, 9 }, decoder.getObjects().Keys.ToArray());
            VCDObject person = decoder.getObject(7);
            Assert.Equal(7u, person.m_objectId);
            Assert.Equal("Person", person.m_class);
            Assert.Equal(1.25, person.m_speed);
            Assert.True(person.m_isTracked && person.m_isThermal && person.m_isInView && person.m_isAlarming);
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4 }, new[] { person.m_bbLeft, person.m_bbTop, person.m_bbRight, person.m_bbBottom });
            Assert.Equal(2, person.getShape().Count);
            // The trajectory starts at 0.05,0.1, and a point's Key is its x value.
            Assert.Equal(0.05, person.getTrajectory().First().Key);
            VCDObject vehicle = decoder.getObject(9);
            Assert.False(vehicle.m_isTracked || vehicle.m_isThermal || vehicle.m_isAlarming);
            Assert.True(vehicle.m_isInView);
            Assert.Equal(3, vehicle.getShape().Count);
            Assert.Empty(vehicle.getTrajectory());
        }

        [Fact]
        public void LaterPacketUpdatesOneObjectInPlaceAndDeletesTheOther()
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, TwoObjects);
            VCDObject person = decoder.getObject(7);
            VCDObject vehicle = decoder.getObject(9);

            // DELETE 12 names an id never seen, and the packet must still succeed.
            Assert.True(Decode(decoder, "OBJECT 7 Person - 2 1.2 0.4 1.3 0.5 1.2,0.4 -\nDELETE 9\nDELETE 12\n"));

            // The same instance is still returned for id 7, so the update rewrites the kept object
            // rather than replacing it.
            Assert.Same(person, decoder.getObject(7));
            Assert.False(person.m_isInView || person.m_isTracked);
            Assert.Equal(1.2, person.m_bbLeft);
            Assert.Single(person.getShape());
            Assert.Empty(person.getTrajectory());
            Assert.Null(decoder.getObject(9));
            // The deleted vehicle, still held by the test, has its shape emptied.
            Assert.Empty(vehicle.getShape());
            Assert.Equal(new uint[] { 7 }, decoder.getObjects().Keys.ToArray());
        }

        [Fact]
        public void AbsentObjectIsNullAndNotInserted()
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, TwoObjects);

            // Asking for an absent id gives null and adds no entry, so the count stays at 2.
            Assert.Null(decoder.getObject(8));
            Assert.Equal(2, decoder.getObjects().Count);
        }

        [Theory]
        [InlineData("OBJECT 5 Person V 1 0 0 1 1 - -\nOBJECT 6 Person X 1 0 0 1 1 - -\n", "line 2")]
        [InlineData("DOME ON CLICK\n", "line 1")]
        [InlineData("\nDOME ON SLEEP 1\n", "line 2")]
        [InlineData("OBJECT 5 Person V 1 0 0 1 1 0.5;0.5 -\n", "line 1")]
        [InlineData("COUNTER 300 1 In Door\n", "line 1")]
        [InlineData("RULE 1\n", "line 1")]
        public void UnreadablePacketChangesNothingAndSaysWhy(string packet, string line)
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, TwoObjects);

            Assert.False(Decode(decoder, packet));

            Assert.StartsWith(line + ":", decoder.lastError());
            Assert.Equal(new uint[] { 7, 9 }, decoder.getObjects().Keys.ToArray());
            Assert.Equal(EVCD_DomeStatus.e_dome_on, decoder.getDomeStatus());
            Assert.Equal(7u, decoder.trackedObject());
        }

        [Fact]
        public void EventsOfTheLatestPacketTakeTheirAlarmTypesName()
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, "EVENT 1 1 3 Old rule\n");

            Assert.True(Decode(decoder, "EVENT 2 9 7 Fence east\nEVENT 3 4 8 Unnamed code\n"));

            var events = decoder.getEvents();
            // Only the latest packet's two events remain; the earlier Old rule event is gone.
            Assert.Equal(2, events.Count);
            Assert.Equal("Fence east", events[0].m_ruleName);
            Assert.Equal(2u, events[0].m_ruleNumber);
            Assert.Equal(7u, events[0].m_Object);
            // Alarm code 9 gives this type name, and code 4 has none, so it gives Not set.
            Assert.Equal("ALARM_EVENT_TYPE_INTERSECT", events[0].m_ruleType);
            Assert.Equal("Not set", events[1].m_ruleType);
        }

        [Fact]
        public void CountersRaiseTheFlagUntilReset()
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, "COUNTER 2 5 Crossing Gate in\n");
            Assert.True(decoder.counterUpdates());
            decoder.resetCounterState();
            Assert.False(decoder.counterUpdates());
            Decode(decoder, TwoObjects);
            // A packet with no COUNTER lines leaves the flag down after a reset.
            Assert.False(decoder.counterUpdates());

            Decode(decoder, "COUNTER 2 6 Crossing Gate in\nCOUNTER 1 1 Occupancy Hall\n");

            Assert.True(decoder.counterUpdates());
            // Keys come back as 1, 2 although they were sent as 2 then 1. Counter 2 keeps its
            // entry but takes the new value 6.
            Assert.Equal(new byte[] { 1, 2 }, decoder.getCounters().Keys.ToArray());
            VCDCounter gate = decoder.getCounters()[2];
            Assert.Equal(6u, gate.m_value);
            // The name is the rest of the line after the type field, so Gate in keeps its space.
            Assert.Equal("Gate in", gate.m_name);
            Assert.Equal("Crossing", gate.m_type);
        }

        [Fact]
        public void DisposeEmptiesTheDecoder()
        {
            var decoder = new CVCDDecoder();
            Decode(decoder, TwoObjects + "EVENT 1 9 7 Fence\nCOUNTER 1 1 In Door\n");
            VCDObject person = decoder.getObject(7);

            decoder.Dispose();

            Assert.Empty(decoder.getObjects());
            Assert.Empty(decoder.getEvents());
            Assert.Empty(decoder.getCounters());
            // Dispose also empties the shape of an object the caller still holds.
            Assert.Empty(person.getShape());
        }
    }
}
