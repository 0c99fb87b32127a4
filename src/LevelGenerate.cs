/*
 * Turns a parsed MIDI file into a flat list of notes with start times and lengths in seconds. Load
 * pairs note-on and note-off events by note number while reading the tempo. It then converts ticks
 * to seconds and compresses the parts of the timeline after the second and third section starts by
 * those sections' speed factors.
 */
using UnityEngine;
using csmidi;
using System.Collections.Generic;

public class LevelGenerate 
{
    public class MidiNode
    {
        /// <summary>
        /// n is the note number and tick the absolute start. duration holds ticks until the second
        /// loop of Load turns it, like time, into seconds.
        /// </summary>
        public int n;
        public long tick;
        public float time;
        public float duration;
    }

    /// <summary>
    /// Set by the last tempo event found in any track and used for the whole file. It stays 0
    /// without one, which makes every time and duration 0.
    /// </summary>
    public float m_msPerTick;
    /// <summary>
    /// Ordered by track, then by event within each track, not by time across tracks.
    /// </summary>
    public List<MidiNode> m_midiNodes = new List<MidiNode>();

    public LevelGenerate()
    {

    }

    public void Load(MidiFile midiFile, float[] songTrackClip, float[] songTrackSpeed)
    {
        m_midiNodes.Clear();

        // Notes still open, keyed by note number. A second note-on for an open number is skipped,
        // and a note never closed keeps duration 0.
        Dictionary<int, MidiNode> tickingNodes = new Dictionary<int, MidiNode>();

        m_msPerTick = 0;
        for(int i = 0; i < midiFile.midiTracks.Count; i++)
        {
            MidiTrack track = midiFile.midiTracks[i];
            for(int j = 0; j < track.midiEvents.Count; j++)
            {
                MidiEvent e = track.midiEvents[j];
                if(e.GetType() == typeof(csmidi.MetaMidiEvent))
                {
                    csmidi.MetaMidiEvent metaEvent = (MetaMidiEvent)e;
                    if(metaEvent.getMetaType() == csmidi.MetaType.TempoSetting)
                    {
                        byte[] eventData = metaEvent.getEventData();
                        int rawData = 0;
                        //récupère le byte du mp
                        for(int k = 0; k < 3; k++)
                        {
                            // The last three bytes are read big-endian as microseconds per quarter
                            // note: 500000 gives tempo 120, and with timeDivision 480 each tick
                            // lasts 60000 / (120 × 480) ≈ 1.04 ms.
                            rawData = rawData * 256 + eventData[eventData.Length - 3 + k];
                        }
                        //Tempo = 60 000 000/rapport
                        float tempo = 60000000f / rawData;
                        //tempo * 4 = nombre de event dans 60 000 ms
                        //60 000 / (nombre de event dans 60 000 ms * timeDivision) → temps en ms entre deux event→ pour transformer en ms / on divise par par seconde
                        m_msPerTick = 60000f / (tempo * midiFile.timeDivision);
                    }
                }
                else if(e.GetType() == typeof(MessageMidiEvent))
                {
                    MessageMidiEvent messageEvent = e as MessageMidiEvent;
                    // A note-on with velocity 0 counts as a note-off, as MIDI allows.
                    if(messageEvent.type == csmidi.NormalType.NoteOFF || (messageEvent.type == csmidi.NormalType.NoteON && messageEvent.parameter2 == 0))
                    {
                        if(tickingNodes.ContainsKey(messageEvent.parameter1))
                        {
                            MidiNode midiNode = tickingNodes[messageEvent.parameter1];
                            midiNode.duration = messageEvent.absoluteTicks - midiNode.tick;
                            tickingNodes.Remove(messageEvent.parameter1);
                        }
                    }
                    else if(messageEvent.type == NormalType.NoteON)
                    {
                        if(tickingNodes.ContainsKey(messageEvent.parameter1))
                        {
                            continue;
                        }
                        MidiNode midiNode = new MidiNode();
                        midiNode.n = messageEvent.parameter1;
                        midiNode.tick = messageEvent.absoluteTicks;
                        tickingNodes.Add(midiNode.n, midiNode);
                        m_midiNodes.Add(midiNode);
                    }
                }
                else if (e.GetType() == typeof(csmidi.SysExMidiEvent))
                {
                    
                }
            }
        }

        for(int i = 0; i < m_midiNodes.Count; i++)
        {
            MidiNode node = m_midiNodes[i];
            float totalTime = node.tick * m_msPerTick / 1000f;
            //tính toán time cho 3 phần phải tách biết 
            float[] portions = new float[3];
            portions[0] = totalTime;
            portions[1] = portions[2] = 0;

            // totalUnit is the speed of the section where the note starts and applies only to its
            // duration.
            float totalUnit = songTrackSpeed[0];
            if(portions[0] > songTrackClip[1])
            {
                portions[1] = portions[0] - songTrackClip[1];
                portions[0] = songTrackClip[1];
                totalUnit = songTrackSpeed[1];
            }
            if(portions[0] + portions[1] > songTrackClip[2])
            {
                portions[2] = portions[1] + portions[0] - songTrackClip[2];
                portions[1] = songTrackClip[2] - portions[0];
                totalUnit = songTrackSpeed[2];
            }

            // With section starts 0, 30, 60 and speeds 1, 1.25, 2, a note at 70 s splits into 30,
            // 30 and 10, giving 30 + 24 + 5 = 59 s. The first section's speed never changes time,
            // and section starts must ascend.
            totalTime = portions[0] + portions[1] / songTrackSpeed[1] + portions[2] / songTrackSpeed[2];

            node.time = totalTime;
            // Duration uses one speed for its whole length, even when the note crosses into the
            // next section.
            node.duration = node.duration * m_msPerTick / (1000f * totalUnit);
        }
    }
}
