/*
 * One row per reflected type, holding Name and Type string pairs. For enum values, Type holds the
 * integer value rather than a type name.
 */
namespace MultiPlug.Ext.CFX.Models.CFXEndpoint
{
    public class MessageTypeChildren
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class MessageTypeProperty
    {
        public string Name { get; set; }
        public MessageTypeChildren[] Types {get;set;}
    }
}
