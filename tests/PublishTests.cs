/*
 * Checks end to end against a live broker that publishers send AMQP messages. It covers saved
 * subscriptions after a reload and start, subscriptions added while running, the conversion of
 * event values, and an unreachable channel being dropped while the others open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amqp;
using CFX.Structures;
using MultiPlug.Ext.CFX.Example;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.Load;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MultiPlug.Ext.CFX.Tests
{
    /// <summary>
    /// Against the RabbitMQ broker (AMQP 1.0) that .ci/run starts on 127.0.0.1:5672.
    /// </summary>
    public class PublishTests : Fixture
    {
        private const string Broker = "amqp://127.0.0.1:5672";

        [Fact]
        public void SavedAndAddedSubscriptionsPublishOnTheQueueAfterStart()
        {
            // Each run uses a fresh queue, so messages left by other runs are not counted.
            string Queue = "/queue/cfx-test-" + Guid.NewGuid();
            CFXEndpointProperties Saved = CreateEndpoint("e", "Handle", "test.station", "Url", Broker, "Username", "guest", "Password", "guest",
                "PublishChannels", Queue, "NewMessageType", "Station State Changed");
            // The publisher that NewMessageType added.
            string M = Saved.Messages[0].Properties.Guid;
            Post("cfxendpoint/messagepublish", "S[0][guid]", M, "S[0][subid][new]", "station.state");

            // The host restarts: the saved settings are loaded into a new Core state, then started.
            Root Settings = JsonConvert.DeserializeObject<Root>(Host.Save(m_Extension));
            // Cleared so that the endpoints come only from the saved settings.
            Core.Instance.CFXEndpoints.Clear();
            m_Extension.Load(Settings);
            m_Extension.Start();
            CFXEndpointProperties EndPoint = Core.Instance.CFXEndpoints[0].Properties;
            try
            {
                // A subscription added after Start, to check that it is wired at once.
                Post("cfxendpoint/messagepublish", "S[0][guid]", M, "S[0][subid][new]", "station.down");
                Assert.True(EndPoint.IsOpen);
                Assert.Equal(new[] { Queue }, EndPoint.OpenedPublishChannels);

                // NewState converts by name and OldState by number, 1 being Idle. The duration
                // does not convert and stays zero, and Other is no property of the message, so it
                // is skipped.
                Host.Fire(m_Extension, "station.state", Fields("NewState", "Busy", "OldState", "1", "OldStateDuration", "not a time", "Other", "x"));
                Host.Fire(m_Extension, "station.down", Fields("NewState", "Down"));
                // No subscription has this id, so only two envelopes arrive.
                Host.Fire(m_Extension, "no.subscription", Fields("NewState", "Idle"));
            }
            finally
            {
                // Stopped in finally so that connections close even when an assertion fails.
                m_Extension.Stop();
            }
            Assert.False(EndPoint.IsOpen);
            Assert.Empty(EndPoint.OpenedPublishChannels);

            // Read after Stop, because the messages wait on the queue.
            List<JObject> Envelopes = Receive(Queue);
            Assert.Equal(2, Envelopes.Count);
            Assert.Equal("CFX.ResourcePerformance.StationStateChanged", (string)Envelopes[0]["MessageName"]);
            Assert.Equal("test.station", (string)Envelopes[0]["Source"]);
            Assert.Equal((int)ResourceState.Busy, (int)Envelopes[0]["MessageBody"]["NewState"]);
            Assert.Equal((int)ResourceState.Idle, (int)Envelopes[0]["MessageBody"]["OldState"]);
            Assert.Equal(TimeSpan.Zero, TimeSpan.Parse((string)Envelopes[0]["MessageBody"]["OldStateDuration"]));
            Assert.Equal((int)ResourceState.Down, (int)Envelopes[1]["MessageBody"]["NewState"]);
        }

        [Fact]
        public void AChannelThatCannotOpenIsLeftOutAndTheOthersOpen()
        {
            string Queue = "/queue/cfx-test-" + Guid.NewGuid();
            // Port 1 refuses the connection, yet the endpoint is still created, with no open
            // channel.
            CFXEndpointProperties Refused = CreateEndpoint("refused", "Url", "amqp://127.0.0.1:1", "PublishChannels", Queue);
            CFXEndpointProperties Good = CreateEndpoint("good", "Url", Broker, "Username", "guest", "Password", "guest", "PublishChannels", Queue);

            m_Extension.Start();
            try
            {
                Assert.Empty(Refused.OpenedPublishChannels);
                Assert.Equal(new[] { Queue }, Good.OpenedPublishChannels);
            }
            finally
            {
                m_Extension.Stop();
            }
        }

        private static List<JObject> Receive(string theQueue)
        {
            Connection Connection = new Connection(new Address("127.0.0.1", 5672, "guest", "guest", "/", "amqp"));
            ReceiverLink Receiver = new ReceiverLink(new Session(Connection), "test-receiver", theQueue);
            List<JObject> Envelopes = new List<JObject>();
            // Waits up to five seconds for the first message and one second for each one after it;
            // a timeout returns null and ends the loop.
            for (Message Message; (Message = Receiver.Receive(TimeSpan.FromSeconds(Envelopes.Any() ? 1 : 5))) != null; )
            {
                // Accepting removes the message from the queue.
                Receiver.Accept(Message);
                Envelopes.Add(JObject.Parse((string)Message.Body));
            }
            Connection.Close();
            return Envelopes;
        }
    }
}
