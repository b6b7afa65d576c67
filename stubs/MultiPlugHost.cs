// Stand-in for the plug-in host's API (MultiPlug.Base and MultiPlug.Extension.Core): only the types
// and members that the extension calls, so that it builds and runs under the short host in example/.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Events;
using MultiPlug.Extension.Core.Exchange;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Base
{
    public class MultiPlugBase
    {
    }
}

namespace MultiPlug.Base.Attribute
{
    [AttributeUsage(AttributeTargets.Class)]
    public class Route : System.Attribute
    {
        public Route(string theValue)
        {
            Value = theValue;
        }

        public string Value { get; private set; }
    }
}

namespace MultiPlug.Base.Exchange
{
    public class Event
    {
    }

    public class Subscription
    {
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Raised by the host when the event that this subscription names fires.
        /// </summary>
        public event PayloadHandler Event;

        public void Fire(Payload thePayload)
        {
            Event?.Invoke(thePayload);
        }
    }
}

namespace MultiPlug.Base.Http
{
    public class RequestContext
    {
        public IEnumerable<KeyValuePair<string, string>> QueryString { get; set; } = new KeyValuePair<string, string>[0];
        public IEnumerable<KeyValuePair<string, string>> FormData { get; set; } = new KeyValuePair<string, string>[0];
        public Uri Referrer { get; set; }
    }

    public abstract class Controller
    {
        public RequestContext Context { get; set; } = new RequestContext();
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public Uri Location { get; set; }
        public object Model { get; set; }
        public Type ModelType { get; set; }
        public KeyValuePair<string, string> Template { get; set; }
        public byte[] RawBytes { get; set; }
        public string MediaType { get; set; }
    }
}

namespace MultiPlug.Extension.Core
{
    public class MultiPlugType<T>
    {
        public T Value { get; set; }
    }

    public abstract class ExtensionBase
    {
        public abstract MultiPlugType<ViewBase[]> Apps { get; }
        public abstract List<Subscription> Subscriptions { get; }
        public abstract event EventHandler<MultiPlugType<ViewBase[]>> AppsUpdated;
        public abstract event EventHandler<List<Event>> EventsUpdated;
        public abstract event EventHandler<List<Subscription>> SubscriptionsUpdated;
        public abstract object Save();
        public abstract void Start();
        public abstract void Stop();
    }
}

namespace MultiPlug.Extension.Core.Views
{
    public enum ViewType
    {
        Extension,
        Assets
    }

    public abstract class ViewBase
    {
        public abstract IEnumerable<Controller> Controllers { get; }
        public abstract Guid Id { get; }
        public abstract bool isPartial { get; }
        public abstract string Name { get; }
        public abstract ViewType Type { get; }
    }
}

namespace MultiPlug.Extension.Core.Exchange
{
    public class PayloadSubject
    {
        public string Subject { get; set; }
        public string Value { get; set; }
    }

    public class Payload
    {
        public string Id { get; set; }
        public PayloadSubject[] Subjects { get; set; }
    }
}

namespace MultiPlug.Extension.Core.Events
{
    public delegate void PayloadHandler(Payload thePayload);
}
