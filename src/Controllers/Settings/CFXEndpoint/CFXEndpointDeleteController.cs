/*
 * Removes the endpoint whose Guid equals the posted EndpointId from the shared list. An unknown or
 * missing id changes nothing, and the reply is 200 in both cases.
 */
using System.Linq;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using System.Net;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    [Route("cfxendpoint/delete")]
    class CFXEndpointDeleteController : Controller
    {
        // Post HTML
        public Response Post(EndpointDelete theModel)
        {
            CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(ep => ep.Properties.Guid == theModel.EndpointId);

            if(EndPoint != null)
            {
                Core.Instance.CFXEndpoints.Remove(EndPoint);
            }

            return new Response { StatusCode = HttpStatusCode.OK };
        }
    }
}
