namespace readit.Model
{
    /// <summary>
    /// Kind of a catalogue item; the service sends it by name.
    /// </summary>
    public enum MediaType
    {
        VIDEO,
        AUDIO,
        SOUNDS,
        DICTATION,
        IPA_LETTER
    }
}
