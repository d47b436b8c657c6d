/*
 * Argument types for triggers, each addressed by TriggerKey. RequestArgsTriggerGetData holds a
 * read-back trigger, CommandArgsTriggerIsEnabled toggles it, and CommandArgsTriggerSetData writes
 * its action, action parameter and release time. The length fields are plain properties. Nothing
 * here ties them to the array or string named beside them, so callers fill both.
 */
namespace CommandRequest
{
    public class RequestArgsTriggerGetData : RequestArgs
    {
        public byte TriggerKey { get; set; }
        public ushort DataLength { get; set; }
        public byte Type { get; set; }
        public byte IsEnabled { get; set; }
        public byte ActionsLength { get; set; }
        public byte[] Actions { get; set; }
        public byte Action { get; set; }
        public byte ActionParameterLength { get; set; }
        public byte[] ActionParameter { get; set; }
        public ushort ReleaseTimeInMs { get; set; }
        public byte PinLabelLength { get; set; }
        public string PinLabel { get; set; }
    }

    public class CommandArgsTriggerIsEnabled : CommandArgs
    {
        public byte TriggerKey { get; set; }
        public byte IsEnabled { get; set; }
    }

    public class CommandArgsTriggerSetData : CommandArgs
    {
        public byte TriggerKey { get; set; }
        public ushort DataLength { get; set; }
        public byte Action { get; set; }
        public byte ActionParameterLength { get; set; }
        public byte[] ActionParameter { get; set; }
        public ushort ReleaseTimeInMs { get; set; }
    }
}
