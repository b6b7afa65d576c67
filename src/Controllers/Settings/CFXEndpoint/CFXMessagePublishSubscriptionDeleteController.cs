/*
 * Deletes a single subscription, given its Guid in sub, from the endpoint whose Guid is Id.
 * Messages are searched in list order, and the reply is 200 whether or not anything was found.
 */
using System.Linq;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using System.Net;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    [Route("cfxendpoint/messagepublish/subscription/delete")]
    class CFXMessagePublishSubscriptionDeleteController : Controller
    {
        public Response Post(MessagePublishSubscriptionDelete theModel)
        {
            CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(ep => ep.Properties.Guid == theModel.Id);

            if (EndPoint != null)
            {
                foreach( CFXMessagePublish msg in EndPoint.Properties.Messages)
                {
                    var Sub = msg.Properties.Subscriptions.FirstOrDefault(s => s.Guid == theModel.sub);
                    if( Sub != null)
                    {
                        msg.Properties.Subscriptions.Remove(Sub);
                        // Only the first message holding that subscription Guid loses it. Breaking
                        // out also ends the loop once a removal has been made.
                        break;
                    }
                }
            }

            return new Response { StatusCode = HttpStatusCode.OK };
        }
    }
}
