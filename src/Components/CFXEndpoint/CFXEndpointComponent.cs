/*
 * Keeps one endpoint's settings in a properties object built around a private AMQP endpoint, and
 * opens, closes and publishes through that endpoint. UpdateProperties copies posted settings in
 * and merges publishers by Guid. Open builds the full URL, adds the channels and records which of
 * them opened. Close shuts the endpoint and empties those lists, so a later Open fills them again.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using CFX;
using CFX.Transport;
using MultiPlug.Ext.CFX.Models.CFXEndpoint;

namespace MultiPlug.Ext.CFX.Components.CFXEndpoint
{
    /// <summary>
    /// One configured CFX endpoint and the AMQP endpoint that it opens.
    /// </summary>
    public class CFXEndpointComponent
    {
        private readonly AmqpCFXEndpoint m_Endpoint = new AmqpCFXEndpoint();

        public CFXEndpointComponent(string theGuid)
        {
            Properties = new CFXEndpointProperties(m_Endpoint) { Guid = theGuid };
        }

        /// <summary>
        /// This is the saved part of the component; the AMQP endpoint itself is never written.
        /// </summary>
        [DataMember]
        public CFXEndpointProperties Properties { get; private set; }

        /// <summary>
        /// Adds a publisher for each known name in NewMessageType, and adopts the given publishers
        /// that are not held yet, wiring their subscriptions.
        /// </summary>
        public void UpdateProperties(CFXEndpointProperties theProperties)
        {
            // Guid and Messages are not copied: the endpoint keeps its identity, and publishers
            // are merged below instead.
            Properties.Handle = theProperties.Handle;
            Properties.Url = theProperties.Url;
            Properties.Username = theProperties.Username;
            Properties.Password = theProperties.Password;
            Properties.Certificate = theProperties.Certificate;
            Properties.PublishChannels = theProperties.PublishChannels;
            Properties.SubscribeChannels = theProperties.SubscribeChannels;

            // Unknown names and a null list add nothing. Example: Station State Changed adds a
            // StationStateChanged publisher with a fresh Guid and with this endpoint's Guid as
            // BackGuid, so its events find this endpoint.
            foreach (string Name in (theProperties.NewMessageType ?? new string[0]).Where(n => MessageTypes.Types.ContainsKey(n)))
            {
                CFXMessagePublish Publish = new CFXMessagePublish();
                Publish.Properties.Guid = Guid.NewGuid().ToString();
                Publish.Properties.BackGuid = Properties.Guid;
                Publish.Properties.MessageType = MessageTypes.Types[Name];
                Properties.Messages.Add(Publish);
            }

            // Publishers already held under the same Guid are skipped, so a repeated post neither
            // duplicates them nor wires their subscriptions twice.
            foreach (CFXMessagePublish Publish in theProperties.Messages.Where(m => !Properties.Messages.Any(h => h.Properties.Guid == m.Properties.Guid)))
            {
                // Loaded settings may carry only the type name, so the Type is looked up from it.
                if (Publish.Properties.MessageType == null && MessageTypes.Types.ContainsKey(Publish.Properties.MessageTypeName ?? ""))
                {
                    Publish.Properties.MessageType = MessageTypes.Types[Publish.Properties.MessageTypeName];
                }
                Publish.Properties.Subscriptions.ForEach(Publish.Attach);
                Properties.Messages.Add(Publish);
            }
        }

        /// <summary>
        /// A channel that does not open is left out of the opened lists; the others still open.
        /// </summary>
        public void Open()
        {
            UriBuilder Url = new UriBuilder(Properties.Url);
            if (!string.IsNullOrEmpty(Properties.Username))
            {
                // Escaped so that characters such as @ or : in the name or password cannot break
                // the user-info part.
                Url.UserName = Uri.EscapeDataString(Properties.Username);
                Url.Password = Uri.EscapeDataString(Properties.Password ?? "");
            }
            Properties.UrlComplete = Url.Uri;

            // The certificate setting is a file path. An error here is not caught and ends Open
            // before any channel is added.
            m_Endpoint.Open(Properties.Handle, string.IsNullOrEmpty(Properties.Certificate) ? null : new X509Certificate2(Properties.Certificate));

            // Each channel is tried once, when ToList runs the filter; a channel that throws is
            // left out, and the rest still open.
            Properties.OpenedPublishChannels = Properties.PublishChannels.Where(c => TryOpen(() => m_Endpoint.AddPublishChannel(Properties.UrlComplete, c))).ToList();
            Properties.OpenedSubscribeChannels = Properties.SubscribeChannels.Where(c => TryOpen(() => m_Endpoint.AddSubscribeChannel(Properties.UrlComplete, c))).ToList();
        }

        public void Close()
        {
            m_Endpoint.Close();
            Properties.OpenedPublishChannels.Clear();
            Properties.OpenedSubscribeChannels.Clear();
        }

        public void Publish(CFXMessage theMessage)
        {
            m_Endpoint.Publish(theMessage);
        }

        private static bool TryOpen(Action theOpen)
        {
            try
            {
                theOpen();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
