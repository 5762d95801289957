/*
 * Defines the messages exchanged in the pipe protocol and their JSON field names for Json.NET.
 * Every message has an id and a millisecond timestamp. A request gets a new GUID as its id, while
 * a response takes the id it is given, so it can carry the id of the request it answers. The
 * parameterless response constructors pass an empty id and exist for deserialization; Json.NET
 * then fills the properties found in the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Talverio.Api;

namespace Talverio.Internal.Protocol
{
    public abstract class Message
    {
        public Message(string id)
        {
            Id = id;
            Timestamp = DateTimeUtils.CurrentTimeInMilliseconds();
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    public abstract class Request : Message
    {
        public Request() : base(System.Guid.NewGuid().ToString()) { }
    }

    public class ListDropsRequest : Request
    {
        public ListDropsRequest() { }
    }

    public class DropFilesRequest : Request
    {
        /// <summary>
        /// Defaults: no files, no compression, and progress reports on.
        /// </summary>
        public DropFilesRequest()
        {
            Files = new List<String>();                
            Compress = false;
            ProgressInfo = true; 
        }

        [JsonProperty("files")]
        public List<String> Files { get; set; }

        [JsonProperty("compress")]
        public bool Compress { get; set; }

        [JsonProperty("progressInfo")]
        public bool ProgressInfo { get; set; }      
    }

    public abstract class Response : Message
    {
        public Response(string id) : base(id)
        {
            // Sets the same timestamp field that the base constructor already set. A new response
            // starts unfinished, unsuccessful and not aborted, with an empty error.
            Timestamp = DateTimeUtils.CurrentTimeInMilliseconds();
            Finished = false;
            Success = false;
            Aborted = false;
            Error = string.Empty;
        }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("finished")]
        public bool Finished { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("aborted")]
        public bool Aborted { get; set; }
    }

    public class ErrorResponse : Response
    {
        // For JSON deserialization use
        public ErrorResponse() : base("") {}

        /// <summary>
        /// An error response is always a finished, aborted failure.
        /// </summary>
        public ErrorResponse(string id, string error, ErrorCode code) : base(id)
        {
            Id = id;
            Error = error;
            Aborted = true;
            Success = false;
            Finished = true;
            Code = code;
        }

        public ErrorResponse(string id, Exception error, ErrorCode code) : base(id) {
            Id = id;
            // A null exception gives the text "Unknown Error".
            Error = (error != null) ? error.Message : "Unknown Error";
            Aborted = true;
            Success = false;
            Finished = true;
            Code = code;
        }

        [JsonProperty("errorCode")]
        public ErrorCode Code { get; set; }

        /// <summary>
        /// Explicit values keep the numbers fixed. Without a converter, Json.NET writes enums as
        /// numbers.
        /// </summary>
        public enum ErrorCode
        {
            Unknown = 0,
            Unexpected = 1,
            SignInRequired = 2,
            PluginTypeNotSupported = 3,
            FileDoesNotExist = 4
        }
    }

    public class ListDropsResponse : Response
    {
        // For JSON deserialization use
        public ListDropsResponse() : base("") {}

        /// <summary>
        /// Only this constructor creates the list. After the parameterless one, Drops stays null
        /// unless the JSON has "drops".
        /// </summary>
        public ListDropsResponse(string id) : base(id)
        {
            Drops = new List<Talverio.Api.Drop>();
        }

        [JsonProperty("drops")]
        public List<Talverio.Api.Drop> Drops {get; set;}
    }

    public class DropFilesResponse : Response
    {
        // For JSON deserialization use
        public DropFilesResponse() : base("") {}

        /// <summary>
        /// DropUrl and File are set only here, so deserialized objects get them from the JSON.
        /// </summary>
        public DropFilesResponse(string id, string file) : base(id)
        {
            DropUrl = string.Empty;
            File = file;
            Progress = 0;
        }

        [JsonProperty("dropUrl")]
        public string DropUrl { get; set; }

        [JsonProperty("uploadedFile")]
        public string File { get; set; }

        [JsonProperty("progress")]
        public uint Progress { get; set; }
    }

}
