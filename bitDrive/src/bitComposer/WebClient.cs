using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// Asks the update service whether a newer version of the software or of a firmware exists, and
/// raises UpdatesAvailable when it does. The service is asked
/// GET {ServiceAddress}?opcode={opcode}&amp;productCode={code} and answers with the latest version
/// as plain text (an empty answer or an error status: nothing known).
/// </summary>
public static class WebClient
{
    public enum UpdateOpcode
    {
        NONE,
        UNKNOWN,
        BIT_DRIVE_SOFTWARE,
        FORZA_AF_BIT_FIRMWARE,
        QUALENIA_DRC_AC_FIRMWARE
    }

    public static event Action<UpdateOpcode, Version> UpdatesAvailable;

    /// <summary>
    /// The update service's address, from the appSetting "UpdateServiceAddress" (the program's
    /// bitDrive.exe.config). Empty: no check is made.
    /// </summary>
    public static string ServiceAddress { get; set; } = ConfigurationManager.AppSettings["UpdateServiceAddress"];

    private static readonly HttpClient httpClient = new HttpClient();

    /// <summary>
    /// Returns at once; the answer is awaited on the thread pool and UpdatesAvailable is raised
    /// there, only when the service knows a version later than currentVersion. No address,
    /// a failed request or an unreadable answer raise nothing.
    /// </summary>
    public static Task CheckUpdate(UpdateOpcode opcode, Version currentVersion, string productCode)
    {
        return Task.Run(async () =>
        {
            try
            {
                if (string.IsNullOrEmpty(ServiceAddress))
                    return;

                string uri = ServiceAddress + "?opcode=" + opcode + "&productCode=" + Uri.EscapeDataString(productCode ?? string.Empty);
                HttpResponseMessage response = await httpClient.GetAsync(uri);
                if (!response.IsSuccessStatusCode)
                    return;

                if (Version.TryParse((await response.Content.ReadAsStringAsync()).Trim(), out Version latestVersion) && latestVersion > currentVersion)
                {
                    UpdatesAvailable?.Invoke(opcode, latestVersion);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        });
    }
}
