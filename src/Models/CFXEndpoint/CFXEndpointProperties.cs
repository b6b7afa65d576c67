/*
 * Settings and runtime view of a single endpoint. Members marked DataMember (connection details,
 * message list, channel names) are saved, while UrlComplete, the opened-channel lists and
 * NewMessageType are not. IsOpen reports the state of the wrapped AMQP endpoint when one was given
 * to the constructor.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using CFX;
using CFX.Structures;
using CFX.Transport;
using MultiPlug.Base;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using MultiPlug.Ext.CFX.Controllers.Settings.CFXEndpoint;

namespace MultiPlug.Ext.CFX.Models.CFXEndpoint
{
    public class CFXEndpointProperties : MultiPlugBase
    {
        /// <summary>
        /// Set only by the constructor that takes an endpoint. The parameterless constructor leaves
        /// it null, so IsOpen reads false.
        /// </summary>
        private AmqpCFXEndpoint m_Endpoint;

        [DataMember]
        public List<CFXMessagePublish> Messages { get; set; } = new List<CFXMessagePublish>();

        [DataMember]
        public string[] PublishChannels { get; set; } = new string[0];

        [DataMember]
        public string[] SubscribeChannels { get; set; } = new string[0];

        public List<string> OpenedPublishChannels {get; set; } = new List<string>();
        public List<string> OpenedSubscribeChannels { get; set; } = new List<string>();

        public CFXEndpointProperties(){}

        public CFXEndpointProperties(AmqpCFXEndpoint Endpoint)
        {
            m_Endpoint = Endpoint;
        }

        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Handle { get; set; }

        [DataMember]
        public string Url { get; set; }
        /// <summary>
        /// Not a DataMember, so it is not saved with the string Url.
        /// </summary>
        public System.Uri UrlComplete { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Certificate { get; set; }

        public string[] NewMessageType { get; set; }

        public bool IsOpen
        {
            get
            {
                return m_Endpoint == null ? false : m_Endpoint.IsOpen;
            }
        }
    }
}
