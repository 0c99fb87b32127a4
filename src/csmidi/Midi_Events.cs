using UnityEngine;

namespace csmidi
{
    /// <summary>
    /// <para>SUMMARY</para>
    /// A midi event. These are the basic elements within a Midi file that make
    /// it able to be played/translated into music.
    /// A base class.
    /// </summary>
    public abstract class MidiEvent
    {
        /// <summary>
        /// The setter rejects negative values. Because the constructor assigns through it, a
        /// negative tick throws at construction. Zero is allowed.
        /// </summary>
        private long _ticks;

        /// <summary>
        /// Ticks that jump from the last time a command was given.
        /// </summary>
        public long absoluteTicks
        {
            get { return _ticks; }
            set
            {
                if (value < 0)
                    throw new System.ArgumentOutOfRangeException("A MidiEvent must be at a time >= 0");
                else
                    _ticks = value;
            }
        }


        /// <summary>
        /// Convert the object to a byte array.
        /// </summary>
        public abstract byte[] getEventData();


        /// <summary>
        /// Midi event
        /// </summary>
        /// <param name="ticks">The current tick when this event happens</param>
        public MidiEvent(long ticks)
        {
            absoluteTicks = ticks;
        }

    } // End-of-Class MidiEvent


    /// <summary>
    /// <para>SUMMARY</para>
    /// A normal Midi event. It has a specific type, a channel where it will be played,
    /// and two parameters.
    /// </summary>
    public class MessageMidiEvent : MidiEvent
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public NormalType type { get; private set; }
        public byte midiChannel;
        public byte parameter1;
        public byte parameter2;

        public MessageMidiEvent(long tick, byte midiChannel, NormalType type, byte par1, byte par2) : base(tick)
        {
            this.midiChannel = midiChannel;
            this.type = type;
            this.parameter1 = par1;
            this.parameter2 = par2;
        }

        /// <summary>
        /// The status byte is the type nibble OR'd with the channel, e.g. NoteON on channel 2 gives
        /// 0x92. The channel must stay within 0-15, or it spills into the type bits.
        /// </summary>
        public override byte[] getEventData()
        {
            byte[] data = new byte[3];
            switch (type)
            {
                // Data bytes are copied as given. Values of 0x80 or more are not masked.
                case NormalType.NoteOFF:
                    data[0] = (byte)(midiChannel | 0x80);
                    data[1] = parameter1;
                    data[2] = parameter2;
                    break;

                case NormalType.NoteON:
                    data[0] = (byte)(midiChannel | 0x90);
                    data[1] = parameter1;
                    data[2] = parameter2;
                    break;

                case NormalType.NoteAftertouch:
                    data[0] = (byte)(midiChannel | 0xA0);
                    data[1] = parameter1;
                    data[2] = parameter2;
                    break;

                case NormalType.Controller:
                    data[0] = (byte)(midiChannel | 0xB0);
                    data[1] = parameter1;
                    data[2] = parameter2;
                    break;

                // Program and ChannelAftertouch carry one data byte, so the array shrinks to 2 and
                // parameter2 is not written.
                case NormalType.Program:
                    data = new byte[2];
                    data[0] = (byte)(midiChannel | 0xC0);
                    data[1] = parameter1;
                    break;

                case NormalType.ChannelAftertouch:
                    data = new byte[2];
                    data[0] = (byte)(midiChannel | 0xD0);
                    data[1] = parameter1;
                    break;

                // In MIDI pitch bend, parameter1 is the low 7 bits and parameter2 the high 7 bits.
                case NormalType.PitchBend:
                    data[0] = (byte)(midiChannel | 0xE0);
                    data[1] = parameter1;
                    data[2] = parameter2;
                    break;
            } // end switch
            // A type matching no case returns three zero bytes.
            return data;
        }
    } // end-of-class MessageMidiEvent


    /// <summary>
    /// <para>SUMMARY</para>
    /// A meta event. This is used for the copyright info, track name, etc.
    /// </summary>
    public class MetaMidiEvent : MidiEvent
    {
        private byte[] data;
        private byte metaType;

        public MetaMidiEvent(long tick, byte _metaType, byte[] _data) : base(tick)
        {
            this.metaType = _metaType;
            this.data = _data;
        }

        /// <summary>
        /// Layout is 0xFF, type, variable-length size, then data. A 3-byte track name gives FF 03
        /// 03 followed by the 3 bytes. Null data throws.
        /// </summary>
        public override byte[] getEventData()
        {
            byte[] lenBytes = VariableLength.ConvertToVariableLength(this.data.Length);
            byte[] data = new byte[this.data.Length + 2 + lenBytes.Length];
            data[0] = 0xFF;
            data[1] = this.metaType;
            System.Array.Copy(lenBytes, 0, data, 2, lenBytes.Length);
            System.Array.Copy(this.data, 0, data, 2 + lenBytes.Length, this.data.Length);
            return data;
        }

        /// <summary>
        /// Unlisted bytes map to UNKNOWN, while getEventData still writes the raw byte unchanged.
        /// </summary>
        public MetaType getMetaType()
        {
            byte type = this.metaType;
            switch (type)
            {
                case 0x00:
                    return MetaType.SequenceNumber;
                case 0x01:
                    return MetaType.TextEvent;
                case 0x02:
                    return MetaType.CopyrightNotice;
                case 0x03:
                    return MetaType.TrackName;
                case 0x04:
                    return MetaType.InstrumentName;
                case 0x05:
                    return MetaType.LyricText;
                case 0x06:
                    return MetaType.MarkerText;
                case 0x07:
                    return MetaType.CuePoint;
                case 0x20:
                    return MetaType.ChannelPrefix;
                case 0x2F:
                    return MetaType.EndOfTrack;
                case 0x51:
                    return MetaType.TempoSetting;
                case 0x54:
                    return MetaType.SMPTEOffset;
                case 0x58:
                    return MetaType.TimeSignature;
                case 0x59:
                    return MetaType.KeySignature;
                case 0x7F:
                    return MetaType.SequencerSpecific;
                default:
                    return MetaType.UNKNOWN;
            } // end switch
        }
    }


    /// <summary>
    /// <para>SUMMARY</para>
    /// A sysex event. This is an advanced-midi event. An event that depends
    /// on a electronic instrument and as such won't work right with most
    /// instruments.
    /// </summary>
    public class SysExMidiEvent : MidiEvent
    {
        private byte[] data;
        private byte sysexType;

        public SysExMidiEvent(long tick, byte sysexType, byte[] data) : base(tick)
        {
            this.sysexType = sysexType;
            this.data = data;
        }

        /// <summary>
        /// Layout is the type byte, variable-length size, then data. Unlike meta events, there is
        /// no 0xFF prefix.
        /// </summary>
        public override byte[] getEventData()
        {
            byte[] lenBytes = VariableLength.ConvertToVariableLength(this.data.Length);
            byte[] data = new byte[this.data.Length + 1 + lenBytes.Length];
            data[0] = this.sysexType;
            System.Array.Copy(lenBytes, 0, data, 1, lenBytes.Length);
            System.Array.Copy(this.data, 0, data, 1 + lenBytes.Length, this.data.Length);
            return data;
        }
    } // End-of-class SysExMidiEvent
} // End-of-namespace
