/*
 * Maps each message type to the alias written in the message header. The alias is stored as an
 * attribute on each enum member and read back through reflection by GetAlias.
 */
using System;

namespace Talverio.Internal.Protocol
{
    public enum MessageType
    {
        /// <summary>
        /// Has no alias, so GetAlias returns null for it.
        /// </summary>
        Invalid,

        [MessageTypeInfo("listDropsRequest")]
        ListDropsRequest,
        [MessageTypeInfo("listDropsResponse")]
        ListDropsResponse,

        [MessageTypeInfo("dropFilesRequest")]
        DropFilesRequest,
        [MessageTypeInfo("dropFilesResponse")]
        DropFilesResponse,

        [MessageTypeInfo("errorResponse")]
        ErrorResponse
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MessageTypeInfo : System.Attribute
    {
        public MessageTypeInfo(string alias)         
        {
            Alias = alias;
        }

        public string Alias { get; private set; }
    }

    public static class MessageTypeExtension
    {
        public static string GetAlias(this MessageType value)
        {
            Type type = value.GetType();
            
            System.Reflection.FieldInfo fi = type.GetField(value.ToString());
            // Enum members are public static fields, so their attributes are read from the
            // FieldInfo named by the member.
            MessageTypeInfo[] attributes = fi.GetCustomAttributes(typeof(MessageTypeInfo), false) as MessageTypeInfo[];
            if (attributes.Length > 0)
                return attributes[0].Alias;
         
            return null;
        }
    }
}
