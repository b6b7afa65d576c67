/*
 * Saves an endpoint with every setting, one publisher and one subscription, then reloads the text
 * into an emptied Core. It checks that each value comes back while run-time members stay out of
 * the saved text.
 */
using System.Linq;
using CFX.Production;
using MultiPlug.Ext.CFX.Example;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.Load;
using Newtonsoft.Json;
using Xunit;

namespace MultiPlug.Ext.CFX.Tests
{
    public class SaveLoadTests : Fixture
    {
        [Fact]
        public void SavedSettingsLoadBackWhole()
        {
            // The certificate is only a path string here; the endpoint is never opened, so no such
            // file is needed.
            string M = CreateEndpoint("e", "Handle", "line.1", "Url", "amqp://127.0.0.1:5672", "Username", "user", "Password", "secret", "Certificate", "client.pfx",
                "PublishChannels", "/queue/p", "SubscribeChannels", "/queue/s", "NewMessageType", "Work Started").Messages[0].Properties.Guid;
            Post("cfxendpoint/messagepublish", "S[0][guid]", M, "S[0][subid][new]", "event.1");

            string Saved = Host.Save(m_Extension);
            // The test expects these run-time members to be left out of the save.
            Assert.DoesNotContain("MessageTypeProperties", Saved);
            Assert.DoesNotContain("IsOpen", Saved);
            Assert.DoesNotContain("OpenedPublishChannels", Saved);

            // Emptied so that Single sees only the endpoint rebuilt by Load.
            Core.Instance.CFXEndpoints.Clear();
            m_Extension.Load(JsonConvert.DeserializeObject<Root>(Saved));

            CFXEndpointProperties EndPoint = Assert.Single(Core.Instance.CFXEndpoints).Properties;
            Assert.Equal(new[] { "e", "line.1", "amqp://127.0.0.1:5672", "user", "secret", "client.pfx" },
                new[] { EndPoint.Guid, EndPoint.Handle, EndPoint.Url, EndPoint.Username, EndPoint.Password, EndPoint.Certificate });
            Assert.Equal(new[] { "/queue/p" }, EndPoint.PublishChannels);
            Assert.Equal(new[] { "/queue/s" }, EndPoint.SubscribeChannels);
            CFXMessagePublishProperties Publisher = Assert.Single(EndPoint.Messages).Properties;
            Assert.Equal(new[] { M, "e", "Work Started" }, new[] { Publisher.Guid, Publisher.BackGuid, Publisher.MessageTypeName });
            Assert.Equal(typeof(WorkStarted), Publisher.MessageType);
            Assert.Equal(3, Publisher.MessageTypeProperties.Length);
            // After Load, the publisher's subscription is also listed among the extension's
            // subscriptions.
            Assert.Equal("event.1", Assert.Single(m_Extension.Subscriptions).Id);
        }
    }
}
