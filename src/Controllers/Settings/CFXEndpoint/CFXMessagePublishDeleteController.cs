/*
 * Removes the message publish MessagePublishId from the endpoint EndpointId. An unknown endpoint
 * or message is ignored, and the reply is always 200.
 */
using System.Linq;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using System.Net;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    [Route("cfxendpoint/messagepublish/delete")]
    class CFXMessagePublishDeleteController : Controller
    {
        public Response Post(MessagePublishDelete theModel)
        {
            CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(ep => ep.Properties.Guid == theModel.EndpointId);

            if ( EndPoint != null)
            {
                CFXMessagePublish MessagePublish = EndPoint.Properties.Messages.FirstOrDefault(msg => msg.Properties.Guid == theModel.MessagePublishId);
                if (MessagePublish != null)
                {
                    // Its subscriptions go with it, because the extension's Subscriptions getter
                    // reads each endpoint's Messages list afresh on every read.
                    EndPoint.Properties.Messages.Remove(MessagePublish);
                }
            }

            return new Response { StatusCode = HttpStatusCode.OK };
        }
    }
}
