using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CFX;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;
using MultiPlug.Extension.Core.Exchange;

namespace MultiPlug.Ext.CFX.Components.CFXEndpoint
{
    /// <summary>
    /// Publishes a message of its type on its endpoint (found by BackGuid) whenever one of its
    /// subscriptions' events fires.
    /// </summary>
    public class CFXMessagePublish
    {
        [DataMember]
        public CFXMessagePublishProperties Properties { get; set; } = new CFXMessagePublishProperties { Subscriptions = new List<Subscription>() };

        public void Attach(Subscription theSubscription)
        {
            theSubscription.Event += OnEvent;
        }

        private void OnEvent(Payload thePayload)
        {
            CFXEndpointComponent EndPoint = Core.Instance.CFXEndpoints.FirstOrDefault(ep => ep.Properties.Guid == Properties.BackGuid);

            if (EndPoint == null || !EndPoint.Properties.IsOpen || Properties.MessageType == null)
            {
                return;
            }

            CFXMessage Message = (CFXMessage)Activator.CreateInstance(Properties.MessageType);

            foreach (PayloadSubject Subject in thePayload.Subjects)
            {
                PropertyInfo Property = Properties.MessageType.GetProperty(Subject.Subject);
                if (Property == null || !Property.CanWrite)
                {
                    continue;
                }
                try
                {
                    // Enums by name or number, nullable and other convertible types.
                    Property.SetValue(Message, TypeDescriptor.GetConverter(Property.PropertyType).ConvertFromInvariantString(Subject.Value));
                }
                catch (Exception)
                {
                    // A value that does not convert leaves its property unset.
                }
            }

            EndPoint.Publish(Message);
        }
    }
}
