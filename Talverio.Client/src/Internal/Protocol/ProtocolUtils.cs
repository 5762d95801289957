/*
 * Builds and parses pipe protocol text. CreateMessage writes the type's alias and the Base64 of
 * the data's JSON. Convert splits a line in ExtractInfo, looks the alias up in a table built from
 * the enum attributes, decodes the payload and deserializes it into the matching message class.
 * Text that does not yield a known alias gives type Invalid and a null message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talverio.Api;
using Newtonsoft.Json;

namespace Talverio.Internal.Protocol
{
    public static class ProtocolUtils
    {
        /// <summary>
        /// Built once from the attribute aliases. Two equal aliases would make the initializer
        /// throw when the class is first used.
        /// </summary>
        static readonly Dictionary<string, MessageType> typeInfo = new Dictionary<string, MessageType>()
        {
            { MessageType.DropFilesRequest.GetAlias(), MessageType.DropFilesRequest },
            { MessageType.DropFilesResponse.GetAlias(), MessageType.DropFilesResponse },
            { MessageType.ListDropsRequest.GetAlias(), MessageType.ListDropsRequest },
            { MessageType.ListDropsResponse.GetAlias(), MessageType.ListDropsResponse },
            { MessageType.ErrorResponse.GetAlias(), MessageType.ErrorResponse }
        };

        /// <summary>
        /// Wire format is "talverio=&lt;alias&gt;;&lt;Base64 JSON&gt;". Base64 contains no ';', so
        /// the split in ExtractInfo is unambiguous.
        /// </summary>
        public static readonly string messageTemplate = "talverio={0};{1}";
        static readonly char[] separators = new char[] {'=', ';'};

        /// <summary>
        /// For example, a ListDropsRequest gives "talverio=listDropsRequest;" followed by the
        /// encoded JSON with its id and timestamp.
        /// </summary>
        public static string CreateMessage<T>(MessageType type, T data)
        {
            return string.Format(messageTemplate,
                                   type.GetAlias(),
                                    TextUtils.Base64Encode(JsonConvert.SerializeObject(data)));
        }

        public static Message Convert(string data, out MessageType type)
        {
            string jsonData = "";
            type = ExtractInfo(data, out jsonData);          

            switch (type)
            {
                case MessageType.DropFilesRequest:
                    return FromJson<DropFilesRequest>(jsonData);
                case MessageType.DropFilesResponse:
                    return FromJson<DropFilesResponse>(jsonData);
                case MessageType.ErrorResponse:
                    return FromJson<ErrorResponse>(jsonData);
                case MessageType.ListDropsResponse:
                    return FromJson<ListDropsResponse>(jsonData);
                case MessageType.ListDropsRequest:
                    return FromJson<ListDropsRequest>(jsonData);
                default:
                    break;
            }

            return null;
        }
     
        /// <summary>
        /// Null or empty text gives null for the reference types used here instead of a parse
        /// error.
        /// </summary>
        private static T FromJson<T>(string jsonData)
        {
            if (!string.IsNullOrEmpty(jsonData))
                return JsonConvert.DeserializeObject<T>(jsonData);

            return default(T);
        }

        // Retrieves message type and data from web page message payload
        // Format = talverio=type;json
        private static MessageType ExtractInfo(string data, out string jsonData)
        {
            jsonData = "";

            // Data = talverio=alias;json-payload, without header the message type is invalid
            if (!string.IsNullOrEmpty(data))
            {
                // Empty segments are dropped, so "talverio=x;;abc" is read as having payload "abc".
                // Anything after a second ';' is ignored.
                string[] output = data.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if (output != null && output.Length >= 2)
                {
                    // Replace removes "talverio=" anywhere in the segment, so a first segment
                    // without that prefix still resolves if it equals an alias.
                    string alias = output[0].Replace("talverio=", "");
                    string protocolData = output[1];
                    if (!string.IsNullOrEmpty(alias) && typeInfo.ContainsKey(alias))
                    {
                        if(!string.IsNullOrEmpty(alias))
                            jsonData = TextUtils.Base64Decode(protocolData);

                        return typeInfo[alias];
                    }
                }                            
            }

            // Reached for null or empty text, for fewer than two non-empty segments, or for an
            // unknown alias; jsonData stays empty.
            return MessageType.Invalid;
        }
    }
}
