/*
 * Tests that drive the CFX extension's settings routes through the fixture's Get, Post and Call
 * helpers and check the returned models, templates, status codes and redirects. Each test first
 * builds endpoints with CreateEndpoint and then reads the shared state in
 * Core.Instance.CFXEndpoints or on the extension. Models fetched earlier are asserted on again
 * after later posts, so the tests expect the routes to change the stored objects in place rather
 * than replace them.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using CFX.Production;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Extension.Core.Views;
using Xunit;

namespace MultiPlug.Ext.CFX.Tests
{
    public class SettingsTests : Fixture
    {
        /// <summary>
        /// Route of the publisher page; the delete routes are built by appending to it.
        /// </summary>
        private const string Publish = "cfxendpoint/messagepublish";

        [Fact]
        public void HomeCountsTheEndpoints()
        {
            CreateEndpoint("a");
            CreateEndpoint("b");

            // An empty path selects the settings home page.
            Response Home = Get("");

            // The count is reported as a string, so two endpoints give "2".
            Assert.Equal("2", ((Models.Settings.Home)Home.Model).CFXEndpointsCount);
            Assert.StartsWith("<style>", Home.Template.Value);
        }

        [Fact]
        public void EndpointListHoldsEveryEndpoint()
        {
            CreateEndpoint("a");
            CreateEndpoint("b");

            Response List = Get("cfxendpoints");

            // Endpoints are listed in the order they were created.
            Assert.Equal(new[] { "a", "b" }, ((CFXEndpointProperties[])List.Model).Select(p => p.Guid));
            Assert.Contains("CFXEndpoint?id=@Model.Guid", List.Template.Value);
        }

        [Fact]
        public void EndpointPageCreatesAndUpdatesAnEndpoint()
        {
            // A GET without an id returns a blank model with a fresh GUID but stores nothing,
            // which the next line confirms.
            CFXEndpointProperties Blank = (CFXEndpointProperties)Get("cfxendpoint").Model;
            Assert.True(Guid.TryParse(Blank.Guid, out _));
            Assert.Empty(Core.Instance.CFXEndpoints);

            // Repeated keys become lists; of the two message names, only "Work Started" yields a
            // publisher, and the unknown name is dropped.
            Response Saved = Post("cfxendpoint", "Guid", Blank.Guid, "Handle", "line.1", "PublishChannels", "/queue/a", "PublishChannels", "/queue/b",
                "NewMessageType", "Work Started", "NewMessageType", "No Such Message");
            Assert.Equal(HttpStatusCode.MovedPermanently, Saved.StatusCode);
            // A successful save redirects to the same page with the endpoint's GUID as id.
            Assert.Equal("http://127.0.0.1:8080/CFX/Settings/cfxendpoint?id=" + Blank.Guid, Saved.Location.ToString());

            Response Page = Get("cfxendpoint", "id", Blank.Guid);
            CFXEndpointProperties EndPoint = (CFXEndpointProperties)Page.Model;
            Assert.Equal("line.1", EndPoint.Handle);
            Assert.Equal(new[] { "/queue/a", "/queue/b" }, EndPoint.PublishChannels);
            Assert.StartsWith("<div scope=", Page.Template.Value);
            CFXMessagePublishProperties Publisher = Assert.Single(EndPoint.Messages).Properties;
            Assert.Equal(typeof(WorkStarted), Publisher.MessageType);
            // Each publisher's BackGuid points at the endpoint that owns it.
            Assert.Equal(Blank.Guid, Publisher.BackGuid);
            Assert.Empty(Publisher.Subscriptions);

            // Posting the same Guid again updates that endpoint instead of adding one, and leaving
            // out NewMessageType keeps the existing publisher.
            Post("cfxendpoint", "Guid", Blank.Guid, "Handle", "line.2");
            Assert.Equal("line.2", Assert.Single(Core.Instance.CFXEndpoints).Properties.Handle);
            Assert.Single(EndPoint.Messages);
            // With acronyms preserved, the capital run stays together: "CFXHandle" becomes "CFX
            // Handle".
            Assert.Equal("CFX Handle", MessageTypes.AddSpacesToSentence("CFXHandle", preserveAcronyms: true));
        }

        [Fact]
        public void PublisherPageShowsThePropertyTreeAndAddsSubscriptions()
        {
            // M is the GUID of the endpoint's only publisher.
            string M = CreateEndpoint("e", "NewMessageType", "Work Started").Messages[0].Properties.Guid;

            CFXMessagePublishProperties Publisher = (CFXMessagePublishProperties)Get(Publish, "id", "e", "m", M).Model;
            Assert.Equal("Work Started", Publisher.MessageTypeName);
            // The flattened tree lists the message name, then its Operator property, then that
            // property's ActorType.
            Assert.Equal(new[] { "Work Started", "Operator", "ActorType" }, Publisher.MessageTypeProperties.Select(p => p.Name));
            Assert.Contains(Publisher.MessageTypeProperties[1].Types, c => c.Name == "ActorType" && c.Type == "ActorType");
            Assert.Contains(Publisher.MessageTypeProperties[2].Types, c => c.Name == "Robot" && c.Type == "1");
            // An unknown publisher id or a missing endpoint id both give 404.
            Assert.Equal(HttpStatusCode.NotFound, Get(Publish, "id", "e", "m", "other").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get(Publish, "m", M).StatusCode);

            // Form keys S[i][guid] name the publisher, and S[i][subid][new] adds a subscription
            // that gets a freshly generated GUID.
            Assert.Equal(HttpStatusCode.MovedPermanently, Post(Publish, "S[0][guid]", M, "S[0][subid][new]", "event.1").StatusCode);
            Subscription Added = Assert.Single(Publisher.Subscriptions);
            Assert.Equal("event.1", Added.Id);
            Assert.True(Guid.TryParse(Added.Guid, out _));

            // A subscription keyed by its own GUID is kept and the new one is appended after it.
            Post(Publish, "S[0][guid]", M, "S[0][subid][" + Added.Guid + "]", "event.1", "S[0][subid][new]", "event.2");
            Assert.Equal(new[] { "event.1", "event.2" }, Publisher.Subscriptions.Select(s => s.Id));

            CFXMessagePublishProperties Cyclic = new CFXMessagePublishProperties();
            // Expanding on a background thread lets a runaway recursion fail the 10-second Join
            // instead of hanging the run, and the thread cannot keep the process alive.
            Thread Expand = new Thread(() => Cyclic.MessageType = typeof(Part)) { IsBackground = true };
            Expand.Start();
            Assert.True(Expand.Join(10000), "a type that refers to itself is expanded once");
            // The self-referencing type yields its own name plus one entry for Next, then
            // expansion stops.
            Assert.Equal(new[] { "Part", "Part" }, Cyclic.MessageTypeProperties.Select(p => p.Name));
        }

        /// <summary>
        /// A type whose property refers back to itself, used to test cycle handling.
        /// </summary>
        private class Part
        {
            public Part Next { get; set; }
        }

        [Fact]
        public void DeletesRemoveWhatTheyNameAndAMissAnswersOk()
        {
            CFXEndpointProperties EndPoint = CreateEndpoint("e", "NewMessageType", "Work Started", "NewMessageType", "Station State Changed");
            CFXMessagePublishProperties Publisher = EndPoint.Messages[0].Properties;
            Publisher.Subscriptions.Add(new Subscription { Guid = "s", Id = "event" });

            // Deleting an unknown subscription still answers OK and removes nothing.
            Assert.Equal(HttpStatusCode.OK, Post(Publish + "/subscription/delete", "Id", "e", "sub", "other").StatusCode);
            Assert.Single(Publisher.Subscriptions);
            Post(Publish + "/subscription/delete", "Id", "e", "sub", "s");
            Assert.Empty(Publisher.Subscriptions);

            Assert.Equal(HttpStatusCode.OK, Post(Publish + "/delete", "EndpointId", "e", "MessagePublishId", "other").StatusCode);
            // Deleting by the publisher GUID leaves the other publisher in place.
            Post(Publish + "/delete", "EndpointId", "e", "MessagePublishId", Publisher.Guid);
            Assert.Equal("Station State Changed", Assert.Single(EndPoint.Messages).Properties.MessageTypeName);

            // A missing endpoint id on delete also answers OK.
            Assert.Equal(HttpStatusCode.OK, Post("cfxendpoint/delete", "EndpointId", "other").StatusCode);
            Post("cfxendpoint/delete", "EndpointId", "e");
            Assert.Empty(Core.Instance.CFXEndpoints);
        }

        [Fact]
        public void SubscriptionsListEveryPublishersSubscriptions()
        {
            CreateEndpoint("a", "NewMessageType", "Work Started", "NewMessageType", "Station State Changed");
            CreateEndpoint("b", "NewMessageType", "Work Started");
            CreateEndpoint("c");
            foreach (CFXMessagePublish Publisher in Core.Instance.CFXEndpoints.SelectMany(e => e.Properties.Messages))
            {
                Post(Publish, "S[0][guid]", Publisher.Properties.Guid, "S[0][subid][new]", Publisher.Properties.BackGuid + Publisher.Properties.MessageTypeName);
            }

            // The extension gathers subscriptions across all endpoints in endpoint order and then
            // message order; endpoint c has no publishers and contributes none.
            Assert.Equal(new[] { "aWork Started", "aStation State Changed", "bWork Started" }, m_Extension.Subscriptions.Select(s => s.Id));
        }

        [Fact]
        public void LogoIsServedAsPng()
        {
            Response Logo = Call(ViewType.Assets, "Images/ipc-cfx-logo.png", "GET", Fields(), Fields());

            Assert.Equal("image/png", Logo.MediaType);
            // The body must begin with the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Logo.RawBytes.Take(4));
        }
    }
}
