/*
 * Tests for DistributionSession, most of them run through a TestSession that starts a local
 * NetServer, a first client and, through JoinNew, more clients. A test acts on objects, then calls
 * Pump, which updates the server and each client until a condition holds or 200 rounds pass. Pump
 * swaps clients from last to first, so afterwards DistributionSession.DistributableObjects is the
 * first client's dictionary again, and the dictionary from JoinNew fills only while its client is
 * swapped in. The refusal tests near the end call static members directly, and some call
 * Initialize again with a NetClient alone.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Pellarel.Network;
using Pellarel.Network.Example;
using Pellarel.Network.Serialization;
using Pellarel.Network.Serialization.Types;
using Xunit;

namespace Pellarel.Tests
{
    /// <summary>
    /// Nothing here registers a serializer for Guid, and UnknownCustomTypeIsRefused expects
    /// distributing this object to throw for that reason.
    /// </summary>
    public class WithUnknownType : DistributableObject
    {
        [Distribute]
        public Guid Id { get; set; }
    }

    /// <summary>
    /// No test passes this class to Initialize, so UnregisteredTypeIsRefused expects CreateObject
    /// and DistributeObject to throw for it.
    /// </summary>
    public class Unregistered : DistributableObject
    {
    }

    public enum Mode
    {
        Off,
        On
    }

    public class WithEnum : DistributableObject
    {
        private DistributableProperty<Mode> _mode;

        /// <summary>
        /// The name given to Register matches the Mode property marked with Distribute.
        /// UnknownPropertyNameIsRefused shows that a name matching no property throws.
        /// </summary>
        public WithEnum() : base()
        {
            _mode = DistributableProperty<Mode>.Register("Mode", this, NetChannel.ReliableInOrder1);
        }

        [Distribute]
        public Mode Mode
        {
            get { return _mode.GetValue(); }
            // The value set here is not read back at once: the second test waits in Pump until the
            // getter gives Mode.On.
            set { _mode.SetValue(value); }
        }
    }

    public class NetworkTests
    {
        [Fact]
        public void InitializeRegistersTypesLatencyObjectAndStringSerializer()
        {
            // The session registers only ExampleObject, so the other two assertions expect
            // Initialize itself to add NetLatencyObject and the DistributableString serializer.
            using (TestSession session = new TestSession(typeof(ExampleObject)))
            {
                Assert.IsType<ExampleObject>(DistributionSession.CreateObject<ExampleObject>());
                Assert.IsType<NetLatencyObject>(DistributionSession.CreateObject<NetLatencyObject>());
                Assert.IsType<DistributableStringSerializer>(DistributionSerializer.CustomTypesForSerialization[typeof(DistributableString)]);
            }
        }

        [Fact]
        public void DistributedObjectIsEchoedAndCreatedByKeyOnOtherClients()
        {
            using (TestSession session = new TestSession(typeof(ExampleObject)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                ExampleObject example = new ExampleObject();
                // DistributeObject alone does not mark the object distributed; the next assertion
                // expects IsDistributed to become true only after a round through the server.
                DistributionSession.DistributeObject(example);
                Assert.False(example.IsDistributed);

                // Both conditions are needed: the first client's object must be echoed, and the
                // second client must have built its own instance under the same Key.
                Assert.True(session.Pump(() => example.IsDistributed && other.ContainsKey(example.Key)));
                Assert.IsType<ExampleObject>(other[example.Key]);
            }
        }

        [Fact]
        public void PropertyTakesEffectOnlyWhenTheServerEchoesIt()
        {
            using (TestSession session = new TestSession(typeof(ExampleObject), typeof(WithEnum)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                ExampleObject example = DistributionSession.CreateObject<ExampleObject>();
                // Number still reads 0 right after the set, because the new value only takes
                // effect once the server sends it back during Pump.
                example.Number = 7;
                Assert.Equal(0, example.Number);

                Assert.True(session.Pump(() => example.Number == 7));
                Assert.True(session.Pump(() => other.ContainsKey(example.Key) && ((ExampleObject)other[example.Key]).Number == 7));

                // An int-based enum, and an update that arrives before its object is known.
                WithEnum withEnum = DistributionSession.CreateObject<WithEnum>();
                withEnum.Mode = Mode.On;
                // This object is never distributed. Setting Key to 12345 and then Number is
                // expected to reach the second client anyway, which then creates an object for
                // that key with Number 3.
                ExampleObject unknown = new ExampleObject();
                unknown.Key = 12345;
                unknown.Number = 3;
                Assert.True(session.Pump(() => withEnum.Mode == Mode.On));
                Assert.True(session.Pump(() => other.ContainsKey(unknown.Key) && ((ExampleObject)other[unknown.Key]).Number == 3));
            }
        }

        [Fact]
        public void DisposeRemovesTheObjectEverywhere()
        {
            using (TestSession session = new TestSession(typeof(ExampleObject)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                ExampleObject example = DistributionSession.CreateObject<ExampleObject>();
                Assert.True(session.Pump(() => other.ContainsKey(example.Key)));

                // The removal is checked before any Pump, so Dispose takes the object out of the
                // local dictionary at once, and the second client loses it only after updates.
                DistributionSession.Dispose(example);
                Assert.False(DistributionSession.DistributableObjects.ContainsKey(example.Key));
                Assert.True(session.Pump(() => !other.ContainsKey(example.Key)));
            }
        }

        [Fact]
        public void LateClientReceivesObjectsWithCurrentValues()
        {
            using (TestSession session = new TestSession(typeof(ExampleObject)))
            {
                ExampleObject example = DistributionSession.CreateObject<ExampleObject>();
                // These values are set and echoed before the second client exists, so the late
                // client can only get them from what the server sends when it joins.
                example.Number = 5;
                example.Text = new DistributableString("late");
                Assert.True(session.Pump(() => example.Number == 5));

                Dictionary<int, DistributableObject> late = session.JoinNew();
                Assert.True(session.Pump(() => late.ContainsKey(example.Key)));
                Assert.Equal(5, ((ExampleObject)late[example.Key]).Number);
                Assert.Equal("late", ((ExampleObject)late[example.Key]).Text.ToString());
            }
        }

        [Fact]
        public void CustomTypeGoesThroughItsSerializer()
        {
            using (TestSession session = new TestSession(typeof(ExampleObject)))
            {
                ExampleObject example = DistributionSession.CreateObject<ExampleObject>();
                // The text includes a character outside ASCII. Characters stays null until the
                // echo has gone through DistributableStringSerializer and back.
                example.Text = new DistributableString("custom \u03a9");
                Assert.True(session.Pump(() => example.Text.Characters != null));
                Assert.Equal("custom \u03a9", example.Text.ToString());
            }
        }

        [Fact]
        public void LatencyTestMeasuresTheRoundTrip()
        {
            using (TestSession session = new TestSession())
            {
                // The test expects a positive latency only after Pump has carried the test message
                // to the server and back.
                DistributionSession.LatencyTester.RunTest();
                Assert.True(session.Pump(() => DistributionSession.LatencyTester.GetLatency() > 0));
            }
        }

        [Fact]
        public void OtherMessagesReachTheDataRecievedEvents()
        {
            using (TestSession session = new TestSession())
            {
                // No action is needed: the TestSession constructor's discovery and connect already
                // produce ServerDiscovered on the client and StatusChanged on the server, and the
                // handlers record both.
                Assert.Contains(NetMessageType.ServerDiscovered, session.ClientMessages);
                Assert.Contains(NetMessageType.StatusChanged, session.ServerMessages);
            }
        }

        [Fact]
        public void UnregisteredTypeIsRefused()
        {
            // This replaces the static session with a client and no server. The third assertion
            // expects RegisterClass to refuse a type that is not a DistributableObject.
            DistributionSession.Initialize(new NetClient(new NetConfiguration("Pellarel.Tests")), typeof(ExampleObject));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.CreateObject<Unregistered>());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.DistributeObject(new Unregistered()));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.RegisterClass(typeof(string)));
        }

        [Fact]
        public void NoClientOrServerAttachedIsRefused()
        {
            // Client and Server stay null after this test. The next TestSession calls Initialize
            // again and sets them.
            DistributionSession.Client = null;
            DistributionSession.Server = null;
            Assert.Throws<DistributableObjectException>(() => DistributionSession.CreateObject<ExampleObject>());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.DistributeObject(new ExampleObject()));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.ClientUpdate());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.ServerUpdate());
        }

        [Fact]
        public void UnknownPropertyNameIsRefused()
        {
            Assert.Throws<DistributableObjectException>(() => DistributableProperty<int>.Register("Missing", new ExampleObject(), NetChannel.ReliableInOrder1));
        }

        [Fact]
        public void UnknownCustomTypeIsRefused()
        {
            DistributionSession.Initialize(new NetClient(new NetConfiguration("Pellarel.Tests")), typeof(WithUnknownType));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.DistributeObject(new WithUnknownType()));
        }

        [Fact]
        public void InvalidDistributableStringLengthIsRefused()
        {
            // Each buffer holds an int length and then one byte. -1 is negative, and 4 claims
            // three more bytes than follow it, so the serializer is expected to throw for both.
            foreach (int length in new int[] { -1, 4 })
            {
                NetBuffer buffer = new NetBuffer();
                buffer.Write(length);
                buffer.Write((byte)'a');
                Assert.Throws<InvalidOperationException>(() => new DistributableStringSerializer().ReadData(ref buffer));
            }
        }
    }
}
