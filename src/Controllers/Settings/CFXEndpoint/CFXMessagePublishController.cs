using System.Collections.Generic;
using System.Linq;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Properties;
using MultiPlug.Base.Exchange;
using System.Text.RegularExpressions;
using System;
using System.Net;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    /// <summary>
    /// Shows one message publish of an endpoint and adds subscriptions to it. GET needs both the
    /// endpoint Guid in "id" and the message Guid in "m", and answers 404 when either is missing or
    /// unmatched. POST reads form keys made of bracketed segments, turns each "subid" field into a
    /// Subscription, and finds the target message by the "guid" field across all endpoints. It then
    /// adds only the subscriptions it does not already hold.
    /// </summary>
    [Route("cfxendpoint/messagepublish")]
    class CFXMessagePublishController : Controller
    {
        public Response Get()
        {
            CFXMessagePublishProperties Properties = null;

            KeyValuePair<string, string> Guid = Context.QueryString.FirstOrDefault(q => q.Key == "id");
            KeyValuePair<string, string> MessageGuid = Context.QueryString.FirstOrDefault(q => q.Key == "m");

            // Both query keys are required; if either one is absent, Properties stays null and the
            // 404 below is returned.
            if (!Guid.Equals(default(KeyValuePair<string, string>)) && !MessageGuid.Equals(default(KeyValuePair<string, string>)))
            {
                CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(endpoint => endpoint.Properties.Guid == Guid.Value);

                if (EndPoint != null)
                {
                    CFXMessagePublish MessagePublish = EndPoint.Properties.Messages.FirstOrDefault(m => m.Properties.Guid == MessageGuid.Value);
                    if (MessagePublish != null)
                    {
                        Properties = MessagePublish.Properties;
                    }
                }
            }

            if (Properties == null)
            {
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }

            return new Response
            {
                Model = Properties,
                ModelType = typeof(MultiPlug.Ext.CFX.Models.CFXEndpoint.CFXMessagePublishProperties),
                Template = new KeyValuePair<string, string>("CFXMessagePublishView", Resources.CFXMessagePublish)
            };
        }

        public Response Post()
        {
            // Get keys last inline array
            const string ArrayRegex = @"\[(.*?)\]";
            var MatchLastArray = new List<KeyValuePair<MatchCollection, string>>();

            foreach (KeyValuePair<string, string> key in Context.FormData)
            {
                // Keys with no bracketed segment are dropped here and take no further part.
                MatchCollection matches = Regex.Matches(key.Key, ArrayRegex);
                if (matches.Count > 0)
                {
                    MatchLastArray.Add(new KeyValuePair<MatchCollection, string>(matches, key.Value));
                }
            }

            List<Subscription> Form = PopulateSubscriptions(MatchLastArray);

            if (Form.Any())
            {
                // The second bracketed segment names the field. Every collected key needs at least
                // two segments, since Key[1] is indexed. With no "guid" field, Find returns a
                // default pair whose null Value matches no message.
                var Id = MatchLastArray.Find(m => m.Key[1].Groups[1].Value == "guid");

                foreach (CFXEndpointComponent EndPoint in Core.Instance.CFXEndpoints)
                {

                    CFXMessagePublish MessagePublish = EndPoint.Properties.Messages.FirstOrDefault(m => m.Properties.Guid == Id.Value);

                    if (MessagePublish != null)
                    {
                        foreach (Subscription sub in Form)
                        {
                            // A posted subscription is only added when its Guid is not already in
                            // the list, so posting existing rows again does not duplicate them. A
                            // new one then gets a fresh Guid in place of the posted one.
                            if (MessagePublish.Properties.Subscriptions.FirstOrDefault(s => s.Guid == sub.Guid) == null)
                            {
                                sub.Guid = System.Guid.NewGuid().ToString();
                                MessagePublish.Properties.Subscriptions.Add(sub);
                                // Attach runs only after the subscription has been added to the
                                // list.
                                MessagePublish.Attach(sub);
                            }
                        }
                        // Stops at the first endpoint that holds a message with this Guid.
                        break;
                    }
                }
            }

            return new Response { StatusCode = HttpStatusCode.MovedPermanently, Location = Context.Referrer };
        }

        private List<Subscription> PopulateSubscriptions(List<KeyValuePair<MatchCollection, string>> theForm)
        {
            List<KeyValuePair<MatchCollection, string>> SubscriptionFields = theForm.FindAll(m => m.Key[1].Groups[1].Value == "subid");

            if (SubscriptionFields == null)
            {
                return new List<Subscription>();
            }

            // The subscription's Guid comes from the third bracketed segment and its Id from the
            // field value, so "subid" keys need three segments.
            return SubscriptionFields.Select(field => new Subscription
            {
                Guid = field.Key[2].Groups[1].Value,
                Id = field.Value
            }).ToList();
        }
    }
}
