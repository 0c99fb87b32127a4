namespace csmidi
{
    /// <summary>
    /// The kind of a channel message: the high nibble of its midi status byte.
    /// </summary>
    public enum NormalType
    {
        NoteOFF = 0x80,
        NoteON = 0x90,
        NoteAftertouch = 0xA0,
        Controller = 0xB0,
        Program = 0xC0,
        ChannelAftertouch = 0xD0,
        PitchBend = 0xE0
    }
} // end_namespace csmidi
