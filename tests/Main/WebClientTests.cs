/*
 * Tests WebClient.CheckUpdate against UpdateService.UpdateService, a service run in the test
 * process from a dictionary of release keys and versions. An UpdatesAvailable event must be raised
 * only when the service knows a version newer than the one passed in. WebClient's ServiceAddress
 * and its event are static, so the handler is removed in finally, which keeps it from collecting
 * events raised by other tests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update check against the stand-in update service (stubs/UpdateService).
    /// </summary>
    public class WebClientTests
    {
        [Fact]
        public async Task AnUpdateIsRaisedOnlyWhenTheServiceKnowsANewerVersion()
        {
            // The key joins the opcode's name and the name passed as CheckUpdate's last argument,
            // with a slash between them.
            Dictionary<string, Version> releases = new Dictionary<string, Version>
            {
                { "BIT_DRIVE_SOFTWARE/bitDrive.windows", new Version(1, 4, 0, 0) },
            };
            List<KeyValuePair<WebClient.UpdateOpcode, Version>> raised = new List<KeyValuePair<WebClient.UpdateOpcode, Version>>();
            Action<WebClient.UpdateOpcode, Version> handler = (opcode, version) => raised.Add(new KeyValuePair<WebClient.UpdateOpcode, Version>(opcode, version));

            using (UpdateService.UpdateService service = new UpdateService.UpdateService(releases))
            {
                WebClient.ServiceAddress = service.Address;
                WebClient.UpdatesAvailable += handler;
                try
                {
                    await WebClient.CheckUpdate(WebClient.UpdateOpcode.BIT_DRIVE_SOFTWARE, new Version(1, 3, 2, 0), "bitDrive.windows");
                    Assert.Equal(new[] { new KeyValuePair<WebClient.UpdateOpcode, Version>(WebClient.UpdateOpcode.BIT_DRIVE_SOFTWARE, new Version(1, 4, 0, 0)) }, raised);

                    raised.Clear();
                    // An equal version is not newer, so no event may be raised.
                    await WebClient.CheckUpdate(WebClient.UpdateOpcode.BIT_DRIVE_SOFTWARE, new Version(1, 4, 0, 0), "bitDrive.windows");
                    Assert.Empty(raised);
                }
                finally
                {
                    WebClient.UpdatesAvailable -= handler;
                }
            }
        }
    }
}
