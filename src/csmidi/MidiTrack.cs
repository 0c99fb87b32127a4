using System.Collections.Generic;

namespace csmidi
{
  /// <summary>
  /// <para>Summary</para>
  /// A track within a Midi file. Normally containing the notes/events of 1 single instrument
  /// that will be played back on one midi channel. Normally a midi file contains several tracks.
  /// </summary>
  public class MidiTrack
  {
    /// <summary>
    /// A public field, so callers may replace the list. The constructor only ensures it starts
    /// empty rather than null.
    /// </summary>
    public List<MidiEvent> midiEvents;

    public MidiTrack()
    {
      midiEvents = new List<MidiEvent>();
    }

  } // end_class MidiTrack

} // end_namespace csmidi
