namespace csmidi
{
    /// <summary>
    /// The kind of a meta event: the byte after 0xFF in a midi file.
    /// </summary>
    public enum MetaType
    {
        UNKNOWN = -1,
        SequenceNumber = 0x00,
        TextEvent = 0x01,
        CopyrightNotice = 0x02,
        TrackName = 0x03,
        InstrumentName = 0x04,
        LyricText = 0x05,
        MarkerText = 0x06,
        CuePoint = 0x07,
        ChannelPrefix = 0x20,
        EndOfTrack = 0x2F,
        TempoSetting = 0x51,
        SMPTEOffset = 0x54,
        TimeSignature = 0x58,
        KeySignature = 0x59,
        SequencerSpecific = 0x7F
    }
} // end_namespace csmidi
