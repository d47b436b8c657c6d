namespace Help
{
    /// <summary>
    /// The topics the help can open. Each one is a page of its own, named after the id, in the
    /// help folder of each language (Help/eng/MIXER.html, ...).
    /// </summary>
    public enum HelpId
    {
        MAIN_WINDOW,
        INPUT,
        MIXER,
        DELAY,
        USERTUNING_EQUALIZER
    }
}
