/*
 * Request models that the three delete controllers take in their Post methods. The property names
 * are the field names those controllers read.
 */
namespace MultiPlug.Ext.CFX.Models.CFXEndpoint
{
    class EndpointDelete
    {
        public string EndpointId { get; set; }
    }

    class MessagePublishDelete
    {
        public string EndpointId { get; set; }
        public string MessagePublishId { get; set; }
    }

    class MessagePublishSubscriptionDelete
    {
        public string Id { get; set; }
        public string sub { get; set; }
    }
}
