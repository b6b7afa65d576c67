// Stand-in for the IPC CFX SDK: a CFXMessage base, a few message types with a few of their fields,
// and an AmqpCFXEndpoint that does the real AMQP 1.0 work through AMQPNetLite.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Amqp;
using CFX.Structures;
using Newtonsoft.Json;

namespace CFX
{
    public abstract class CFXMessage
    {
    }
}

namespace CFX.Structures
{
    public enum ResourceState
    {
        Off,
        Idle,
        Busy,
        Down
    }

    public enum ActorType
    {
        Human,
        Robot
    }

    public class Operator
    {
        public string OperatorIdentifier { get; set; }
        public string FirstName { get; set; }
        public ActorType ActorType { get; set; }
    }
}

namespace CFX.ResourcePerformance
{
    public class StationStateChanged : CFXMessage
    {
        public ResourceState OldState { get; set; }
        public ResourceState NewState { get; set; }
        public TimeSpan OldStateDuration { get; set; }
    }
}

namespace CFX.Production
{
    public class WorkStarted : CFXMessage
    {
        public Guid TransactionID { get; set; }
        public string PrimaryIdentifier { get; set; }
        public int? Lane { get; set; }
        public Operator Operator { get; set; }
    }
}

namespace CFX.Transport
{
    /// <summary>
    /// One AMQP connection, session and link for each channel added; Publish sends a JSON envelope
    /// on every publish channel.
    /// </summary>
    public class AmqpCFXEndpoint
    {
        private readonly List<Connection> m_Connections = new List<Connection>();
        private readonly List<SenderLink> m_Senders = new List<SenderLink>();
        private string m_Handle;
        private X509Certificate m_Certificate;

        public bool IsOpen { get; private set; }

        public void Open(string theHandle, X509Certificate theCertificate = null)
        {
            m_Handle = theHandle;
            m_Certificate = theCertificate;
            IsOpen = true;
        }

        public void AddPublishChannel(Uri theUri, string theAddress)
        {
            m_Senders.Add(new SenderLink(Connect(theUri), "cfx-sender-" + Guid.NewGuid(), theAddress));
        }

        public void AddSubscribeChannel(Uri theUri, string theAddress)
        {
            // The receiver link is neither kept nor read, so nothing received on a subscribe
            // channel reaches the extension. This is unlike the SDK's endpoint, which raises an
            // event for each message it receives.
            new ReceiverLink(Connect(theUri), "cfx-receiver-" + Guid.NewGuid(), theAddress);
        }

        public void Publish(CFXMessage theMessage)
        {
            // The envelope here has only these five fields, whereas the SDK's envelope also
            // carries Version, Target and RequestID.
            string Envelope = JsonConvert.SerializeObject(new
            {
                MessageName = theMessage.GetType().FullName,
                Source = m_Handle,
                TimeStamp = DateTime.Now,
                UniqueID = Guid.NewGuid(),
                MessageBody = theMessage
            });
            m_Senders.ForEach(s => s.Send(new Message(Envelope)));
        }

        public void Close()
        {
            m_Connections.ForEach(c => c.Close());
            m_Connections.Clear();
            m_Senders.Clear();
            IsOpen = false;
        }

        private Session Connect(Uri theUri)
        {
            string[] User = theUri.UserInfo.Split(new[] { ':' }, 2);
            int Port = theUri.Port > 0 ? theUri.Port : (theUri.Scheme == "amqps" ? 5671 : 5672);
            Address Address = new Address(theUri.Host, Port, User[0] == "" ? null : Uri.UnescapeDataString(User[0]),
                User.Length > 1 ? Uri.UnescapeDataString(User[1]) : null, "/", theUri.Scheme);
            ConnectionFactory Factory = new ConnectionFactory();
            if (m_Certificate != null)
            {
                Factory.SSL.ClientCertificates.Add(m_Certificate);
            }
            Connection Connection = Factory.CreateAsync(Address).GetAwaiter().GetResult();
            m_Connections.Add(Connection);
            return new Session(Connection);
        }
    }
}
