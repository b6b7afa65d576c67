/*
 * Lazily created singleton that holds the list of endpoint components, shared by the extension
 * class and all settings controllers. Load builds a component for each saved endpoint. Start opens
 * every endpoint once, and Stop closes them, with a flag that makes repeated calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CFX.Structures;
using CFX;
using MultiPlug.Extension.Core.Exchange;
using MultiPlug.Extension.Core.Events;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Ext.CFX.Models.Load;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using static MultiPlug.Ext.CFX.Components.CFXEndpoint.CFXMessagePublish;

namespace MultiPlug.Ext.CFX
{
    public class Core
    {
        private static Core m_Instance;
        public static Core Instance
        {
            get
            {
                // The instance is made on first access, and all later reads return that same
                // object.
                if (m_Instance == null)
                {
                    m_Instance = new Core();
                }
                return m_Instance;
            }
        }

        [DataMember]
        public List<CFXEndpointComponent> CFXEndpoints { get; set; } = new List<CFXEndpointComponent>();

        private DateTime m_LastStateChange = DateTime.Now;
        private bool m_Started = false;

        private Core()
        {

        }

        /// <summary>
        /// Appends to the existing list rather than replacing it. Each component is built from the
        /// saved Guid and then given the saved properties.
        /// </summary>
        public void Load(Root theLoadModel)
        {
            foreach (CFXEndpoint endpoint in theLoadModel.CFXEndpoints)
            {
                CFXEndpointComponent instance = new CFXEndpointComponent(endpoint.Properties.Guid);
                instance.UpdateProperties(endpoint.Properties);
                CFXEndpoints.Add(instance);
            }
        }

        public void Start()
        {
            if (m_Started)
            {
                return;
            }
            
            // Opens only the endpoints in the list at this moment; endpoints added later are not
            // opened by this call.
            CFXEndpoints.ForEach(e => e.Open());

            m_Started = true;
        }

        public void Stop()
        {
            if (!m_Started)
            {
                return;
            }

            CFXEndpoints.ForEach(c => c.Close());

            m_Started = false;
        }
    }
}
