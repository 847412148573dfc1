using System;
using System.Collections.Generic;
using Lidgren.Network;
using Pellarel.Network;
using Pellarel.Network.Serialization;
using Pellarel.Network.Serialization.Types;
using Xunit;

namespace Pellarel.Tests
{
    public class WithUnknownType : DistributableObject
    {
        [Distribute]
        public Guid Id { get; set; }
    }

    public class Unregistered : DistributableObject
    {
    }

    public class NetworkTests
    {
        [Fact]
        public void InitializeRegistersTypesLatencyObjectAndStringSerializer()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Assert.IsType<Sample>(DistributionSession.CreateObject<Sample>());
                Assert.IsType<NetLatencyObject>(DistributionSession.CreateObject<NetLatencyObject>());
                Assert.IsType<DistributableStringSerializer>(DistributionSerializer.CustomTypesForSerialization[typeof(DistributableString)]);
            }
        }

        [Fact]
        public void DistributedObjectIsEchoedAndCreatedByKeyOnOtherClients()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                Sample sample = new Sample();
                DistributionSession.DistributeObject(sample);
                Assert.False(sample.IsDistributed);

                Assert.True(session.Pump(() => sample.IsDistributed && other.ContainsKey(sample.Key)));
                Assert.IsType<Sample>(other[sample.Key]);
            }
        }

        [Fact]
        public void PropertyTakesEffectOnlyWhenTheServerEchoesIt()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                Sample sample = DistributionSession.CreateObject<Sample>();
                sample.Number = 7;
                Assert.Equal(0, sample.Number);

                Assert.True(session.Pump(() => sample.Number == 7));
                Assert.True(session.Pump(() => other.ContainsKey(sample.Key) && ((Sample)other[sample.Key]).Number == 7));
            }
        }

        [Fact]
        public void DisposeRemovesTheObjectEverywhere()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Dictionary<int, DistributableObject> other = session.JoinNew();
                Sample sample = DistributionSession.CreateObject<Sample>();
                Assert.True(session.Pump(() => other.ContainsKey(sample.Key)));

                DistributionSession.Dispose(sample);
                Assert.False(DistributionSession.DistributableObjects.ContainsKey(sample.Key));
                Assert.True(session.Pump(() => !other.ContainsKey(sample.Key)));
            }
        }

        [Fact]
        public void LateClientReceivesObjectsWithCurrentValues()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Sample sample = DistributionSession.CreateObject<Sample>();
                sample.Number = 5;
                sample.Text = new DistributableString("late");
                Assert.True(session.Pump(() => sample.Number == 5));

                Dictionary<int, DistributableObject> late = session.JoinNew();
                Assert.True(session.Pump(() => late.ContainsKey(sample.Key)));
                Assert.Equal(5, ((Sample)late[sample.Key]).Number);
                Assert.Equal("late", ((Sample)late[sample.Key]).Text.ToString());
            }
        }

        [Fact]
        public void CustomTypeGoesThroughItsSerializer()
        {
            using (TestSession session = new TestSession(typeof(Sample)))
            {
                Sample sample = DistributionSession.CreateObject<Sample>();
                sample.Text = new DistributableString("custom");
                Assert.True(session.Pump(() => sample.Text.Characters != null));
                Assert.Equal("custom", sample.Text.ToString());
            }
        }

        [Fact]
        public void LatencyTestMeasuresTheRoundTrip()
        {
            using (TestSession session = new TestSession())
            {
                DistributionSession.LatencyTester.RunTest();
                Assert.True(session.Pump(() => DistributionSession.LatencyTester.GetLatency() > 0));
            }
        }

        [Fact]
        public void OtherMessagesReachTheDataRecievedEvents()
        {
            using (TestSession session = new TestSession())
            {
                Assert.Contains(NetMessageType.ServerDiscovered, session.ClientMessages);
                Assert.Contains(NetMessageType.StatusChanged, session.ServerMessages);
            }
        }

        [Fact]
        public void UnregisteredTypeIsRefused()
        {
            DistributionSession.Initialize(new NetClient(new NetConfiguration("Pellarel.Tests")), typeof(Sample));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.CreateObject<Unregistered>());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.DistributeObject(new Unregistered()));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.RegisterClass(typeof(string)));
        }

        [Fact]
        public void NoClientOrServerAttachedIsRefused()
        {
            DistributionSession.Client = null;
            DistributionSession.Server = null;
            Assert.Throws<DistributableObjectException>(() => DistributionSession.CreateObject<Sample>());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.DistributeObject(new Sample()));
            Assert.Throws<DistributableObjectException>(() => DistributionSession.ClientUpdate());
            Assert.Throws<DistributableObjectException>(() => DistributionSession.ServerUpdate());
        }

        [Fact]
        public void UnknownPropertyNameIsRefused()
        {
            Assert.Throws<DistributableObjectException>(() => DistributableProperty<int>.Register("Missing", new Sample(), NetChannel.ReliableInOrder1));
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
