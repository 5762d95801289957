using Talverio.Internal.Protocol;
using Xunit;

namespace Talverio.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ConvertGivesBackTheRequestSent()
        {
            var request = new DropFilesRequest();
            request.Files.Add("a.txt");
            MessageType type;
            var message = ProtocolUtils.Convert(ProtocolUtils.CreateMessage(MessageType.DropFilesRequest, request), out type);
            Assert.Equal(MessageType.DropFilesRequest, type);
            Assert.Equal("a.txt", Assert.IsType<DropFilesRequest>(message).Files[0]);
        }
    }
}
