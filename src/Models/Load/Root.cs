/*
 * Shape of the saved data read by Core.Load: an array of endpoints, each wrapping its saved
 * properties.
 */
using System.Runtime.Serialization;
using MultiPlug.Base;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;


namespace MultiPlug.Ext.CFX.Models.Load
{
    public class CFXEndpoint
    {
        [DataMember]
        public CFXEndpointProperties Properties { get; set; }
    }

    public class Root
    {
        [DataMember]
        public CFXEndpoint[] CFXEndpoints { get; set; }
    }
}
