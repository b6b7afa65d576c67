/*
 * Root page of the settings view. It renders the Home template with the number of configured
 * endpoints, read from the shared Core list on each request.
 */
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.CFX.Models.Settings;
using MultiPlug.Ext.CFX.Properties;
using System.Collections.Generic;

namespace MultiPlug.Ext.CFX.Controllers.Settings.Home
{
    [Route("")]
    class HomeController : Controller
    {
        public Response Get()
        {
            return new Response
            {
                Model = new MultiPlug.Ext.CFX.Models.Settings.Home {
                    CFXEndpointsCount = Core.Instance.CFXEndpoints.Count.ToString()
                },
                ModelType = typeof(MultiPlug.Ext.CFX.Models.Settings.Home),
                Template = new KeyValuePair<string, string>("CFX_Settings_Home", Resources.Home)
            };
        }
    }
}
