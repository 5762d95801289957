namespace Talverio.Internal.Protocol {
  public enum MessageType {
    /// <summary>
    /// Each member carries the wire name used for that message type; Invalid maps to an empty name.
    /// </summary>
    [MessageTypeInfo("")] Invalid,
    [MessageTypeInfo("drop-files-req")] DropFilesRequest,
    [MessageTypeInfo("drop-files-rsp")] DropFilesResponse,
    [MessageTypeInfo("list-drops-req")] ListDropsRequest,
    [MessageTypeInfo("list-drops-rsp")] ListDropsResponse,
    [MessageTypeInfo("error-rsp")] ErrorResponse
  }
}
