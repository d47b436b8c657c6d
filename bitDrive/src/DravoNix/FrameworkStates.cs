namespace DravoNix {
    /// <summary>
    /// The states of DravoNixHelper, in the order it compares them: no engine, engine selected,
    /// driver open (READY), started (PLAYING).
    /// </summary>
    public enum FrameworkStates {
        BLANK,
        ENGINE_SELECTED,
        READY,
        PLAYING
    }
}
