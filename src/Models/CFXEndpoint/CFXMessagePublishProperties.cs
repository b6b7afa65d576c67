using System.Runtime.Serialization;
using System.Collections.Generic;
using MultiPlug.Ext.CFX.Components.CFXEndpoint;
using System;
using System.Linq;
using System.Reflection;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Ext.CFX.Models.CFXEndpoint
{
    /// <summary>
    /// One message publish: its Guid, its subscriptions and its message type. Setting MessageType
    /// uses reflection to build a table of MessageTypeProperty rows, first the message type under a
    /// spaced display name, then each nested class or enum type reachable through properties.
    /// Nested types are taken level by level, each expanded once. Enum rows list each value's name
    /// with its integer value. The table itself is not a DataMember, so it is rebuilt only when
    /// MessageType is set.
    /// </summary>
    public class CFXMessagePublishProperties
    {
        private Type m_MessageType;

        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public List<Subscription> Subscriptions { get; set; }

        public Type MessageType
        {
            get
            {
                return m_MessageType;
            }
            set
            {
                m_MessageType = value;
                // value must be non-null, since its Name is read before anything else.
                MessageTypeName = MessageTypes.AddSpacesToSentence(value.Name, preserveAcronyms: true);

                List<MessageTypeProperty> MessageTypeProperties = new List<MessageTypeProperty>();
                List<Type> ChildTypes = new List<Type>();
                List<MessageTypeChildren> MessageTypeChildren = new List<MessageTypeChildren>();

                // Top level
                foreach (PropertyInfo prop in value.GetProperties())
                {
                    MessageTypeChildren.Add(new MessageTypeChildren { Name = prop.Name, Type = prop.PropertyType.Name });
                    // Enums and any reference type other than string count as children to expand,
                    // arrays and generic collections included. Value types such as int or DateTime
                    // are only listed and never expanded.
                    if (prop.PropertyType.IsEnum || (prop.PropertyType.IsClass && !prop.PropertyType.IsPrimitive && prop.PropertyType != typeof(string)))
                    {
                        if (!ChildTypes.Contains(prop.PropertyType))
                        {
                            ChildTypes.Add(prop.PropertyType);
                        }
                    }
                }
                // Example: a type with properties Name (string) and Kind (enum E with A=0, B=1)
                // gives a first row of [Name:String, Kind:E] and a second row "E" of [A:"0",
                // B:"1"].
                MessageTypeProperties.Add(new MessageTypeProperty
                {
                    Name = MessageTypeName,
                    Types = MessageTypeChildren.ToArray()
                });

                // Nested levels; each type is expanded once, so types that refer back end the loop
                List<Type> ExpandedTypes = new List<Type>();
                // Breadth-first: Children holds the current level, and ChildTypes collects the
                // next one.
                while (ChildTypes.Any())
                {
                    List<Type> Children = ChildTypes;
                    ChildTypes = new List<Type>();
                    // The whole level is marked expanded before it is scanned, so a type that
                    // refers to itself or to a sibling on the same level is not queued again.
                    ExpandedTypes.AddRange(Children);

                    foreach (Type typ in Children)
                    {
                        List<MessageTypeChildren> properties = new List<MessageTypeChildren>();

                        // Sub properties
                        foreach (PropertyInfo prop in typ.GetProperties())
                        {
                            properties.Add(new MessageTypeChildren { Name = prop.Name, Type = prop.PropertyType.Name });
                            if (prop.PropertyType.IsEnum || (prop.PropertyType.IsClass && !prop.PropertyType.IsPrimitive && prop.PropertyType != typeof(string)))
                            {
                                // Skips types already queued for the next level and types already
                                // expanded, which is what lets the loop end.
                                if (!ChildTypes.Contains(prop.PropertyType) && !ExpandedTypes.Contains(prop.PropertyType))
                                {
                                    ChildTypes.Add(prop.PropertyType);
                                }
                            }
                        }

                        // Enums give no rows from GetProperties, so their rows are their values
                        // alone.
                        if (typ.IsEnum)
                        {
                            Array Values = Enum.GetValues(typ);

                            for (int i = 0; i < Values.Length; i++)
                            {
                                // The (int) unboxing assumes an int underlying type; an enum based
                                // on another integer type would throw InvalidCastException here.
                                properties.Add(new MessageTypeChildren { Name = Values.GetValue(i).ToString(), Type = ((int)Values.GetValue(i)).ToString() });
                            }
                        }

                        MessageTypeProperties.Add(new MessageTypeProperty
                        {
                            Name = typ.Name,
                            Types = properties.ToArray()
                        });

                    }
                }


                this.MessageTypeProperties = MessageTypeProperties.ToArray();
            }
        }

        [DataMember]
        public string MessageTypeName { get; set; }

        public MessageTypeProperty[] MessageTypeProperties { get; set; }

        [DataMember]
        public string BackGuid { get; set; }
    }
}
