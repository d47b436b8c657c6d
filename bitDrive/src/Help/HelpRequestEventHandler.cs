namespace Help
{
    /// <summary>
    /// Raised by a panel's help button with the topic that panel asks for.
    /// </summary>
    public delegate void HelpRequestEventHandler(object sender, HelpId helpId);
}
