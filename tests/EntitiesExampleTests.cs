/*
 * Runs the entities example as a separate mono process on a temporary JSON reply and checks that
 * Code 4 prints as TooManyDevices and EventId as given.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class EntitiesExampleTests
    {
        [Fact]
        public void NumericCodeInReplyComesOutAsAuthorizeResult()
        {
            string reply = Path.GetTempFileName();
            File.WriteAllText(reply, "{\"Code\":4,\"EventId\":\"e1\"}");

            int exitCode = WebDAVStepTests.Run(typeof(EntitiesExample.Program), Path.GetTempPath(), out string output, "DeviceAuthResponce", reply);
            File.Delete(reply);

            Assert.Equal(0, exitCode);
            Assert.Contains("Code = TooManyDevices", output);
            Assert.Contains("EventId = e1", output);
        }
    }
}
