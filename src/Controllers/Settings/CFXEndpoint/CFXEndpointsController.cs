/*
 * Answers GET cfxendpoints with the properties of every endpoint held in Core.Instance, paired
 * with the CFXEndpointsView template from the resources. The example host returns that template
 * key and model as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Properties;

namespace MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint
{
    [Route("cfxendpoints")]
    class CFXEndpointsController : Controller
    {
        public Response Get()
        {
            return new Response
            {
                Model = Core.Instance.CFXEndpoints.Select(endpoint => endpoint.Properties).ToArray(),
                ModelType = typeof(CFXEndpointProperties[]),
                Template = new KeyValuePair<string, string>("CFXEndpointsView", Resources.CFXEndpoints)
            };
        }
    }
}
