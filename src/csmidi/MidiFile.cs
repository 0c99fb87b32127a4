using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace csmidi
{
    /// <summary>
    /// <para>SUMMARY</para>
    /// A standard midi file: the time division of its header and the events of each track,
    /// at absolute ticks.
    /// </summary>
    public class MidiFile
    {
        public List<MidiTrack> midiTracks = new List<MidiTrack>();

        /// <summary>
        /// Ticks per quarter note, as the header gives it.
        /// </summary>
        public int timeDivision;

        /// <summary>
        /// Reads the bytes of a TextAsset under Resources, e.g. "initpack/first_snow_mid".
        /// </summary>
        public void loadMidiFromAssets(string path)
        {
            TextAsset asset = Resources.Load<TextAsset>(path);
            loadMidi(asset.bytes);
        }

        public void loadMidiFromFile(string path)
        {
            loadMidi(File.ReadAllBytes(path));
        }

        private void loadMidi(byte[] data)
        {
            midiTracks.Clear();
            int pos = 0;
            // Chunks are a 4-letter id, a 4-byte big-endian length, then the body; unknown ones
            // are skipped.
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int length = (int)readNumber(data, pos + 4, 4);
                pos += 8;
                if (id == "MThd")
                    timeDivision = (int)readNumber(data, pos + 4, 2);
                else if (id == "MTrk")
                    midiTracks.Add(readTrack(data, pos, pos + length));
                pos += length;
            }
        }

        private MidiTrack readTrack(byte[] data, int pos, int end)
        {
            MidiTrack track = new MidiTrack();
            long ticks = 0;
            byte status = 0;
            while (pos < end)
            {
                ticks += readVariableLength(data, ref pos);
                byte b = data[pos];
                if (b == 0xFF)
                {
                    byte metaType = data[pos + 1];
                    pos += 2;
                    track.midiEvents.Add(new MetaMidiEvent(ticks, metaType, readBlock(data, ref pos)));
                }
                else if (b == 0xF0 || b == 0xF7)
                {
                    pos++;
                    track.midiEvents.Add(new SysExMidiEvent(ticks, b, readBlock(data, ref pos)));
                }
                else
                {
                    // A data byte here means the status of the previous channel event repeats
                    // (running status).
                    if (b >= 0x80)
                    {
                        status = b;
                        pos++;
                    }
                    NormalType type = (NormalType)(status & 0xF0);
                    byte par1 = data[pos++];
                    byte par2 = 0;
                    if (type != NormalType.Program && type != NormalType.ChannelAftertouch)
                        par2 = data[pos++];
                    track.midiEvents.Add(new MessageMidiEvent(ticks, (byte)(status & 0x0F), type, par1, par2));
                }
            }
            return track;
        }

        private static long readNumber(byte[] data, int pos, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | data[pos + i];
            return value;
        }

        private static long readVariableLength(byte[] data, ref int pos)
        {
            int start = pos;
            while ((data[pos] & 0x80) != 0)
                pos++;
            pos++;
            byte[] bytes = new byte[pos - start];
            System.Array.Copy(data, start, bytes, 0, bytes.Length);
            return VariableLength.ConvertToLong(bytes);
        }

        /// <summary>
        /// A variable-length size, then that many bytes (meta and sysex bodies).
        /// </summary>
        private static byte[] readBlock(byte[] data, ref int pos)
        {
            int length = (int)readVariableLength(data, ref pos);
            byte[] bytes = new byte[length];
            System.Array.Copy(data, pos, bytes, 0, length);
            pos += length;
            return bytes;
        }

    } // end_class MidiFile

} // end_namespace csmidi
