/*
 * Settings page for a single endpoint, serving both create and edit. GET looks the endpoint up by
 * the "id" query value and, when there is none or it is unknown, shows a blank model with a fresh
 * Guid. POST finds the endpoint by the posted Guid or creates and registers one, applies the form
 * values, and redirects back to the page with that Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Properties;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    [Route("cfxendpoint")]
    class CFXEndpointController : Controller
    {
        // Get HTML
        public Response Get()
        {
            CFXEndpointProperties Properties = null;

            KeyValuePair<string, string> Guid = Context.QueryString.FirstOrDefault(q => q.Key == "id");
            // FirstOrDefault yields a pair with null key and value when no "id" key is present, so
            // comparing with default detects a missing id.
            if (!Guid.Equals(default(KeyValuePair<string, string>)))
            {
                CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(endpoint => endpoint.Properties.Guid == Guid.Value);

                if (EndPoint != null)
                {
                    Properties = EndPoint.Properties;
                }
            }

            if (Properties == null)
            {
                // The new Guid travels with the form, so the POST that follows finds no match and
                // creates the endpoint under this Guid.
                Properties = new CFXEndpointProperties
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Url = "",
                    Handle = "",
                    Username = "",
                    Password = "",
                    Certificate = "",
                    Messages = new List<CFXMessagePublish>()
                };
            }

            return new Response
            {
                Model = Properties,
                ModelType = typeof(CFXEndpointProperties),
                Template = new KeyValuePair<string, string>("CFXApiEndpointView", Resources.CFXEndpoint)
            };
        }

        // Post HTML
        public Response Post(CFXEndpointProperties theModel)
        {
            CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(endpoint => endpoint.Properties.Guid == theModel.Guid);

            if (EndPoint == null)
            {
                // Added to the shared list before its properties are set, so it is visible to
                // later lookups under the posted Guid.
                EndPoint = new CFXEndpointComponent(theModel.Guid);
                Core.Instance.CFXEndpoints.Add(EndPoint);
            }

            EndPoint.UpdateProperties(theModel);

            // Resolving "?id=..." against the referrer keeps its path and replaces only the query,
            // e.g. .../cfxendpoint?id=a becomes .../cfxendpoint?id=b.
            return new Response { StatusCode = HttpStatusCode.MovedPermanently, Location = new Uri(Context.Referrer, "?id=" + theModel.Guid) };
        }
    }
}
