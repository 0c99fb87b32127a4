using System.IO;
using Xunit;

public class MidiTests
{
	[Fact]
	public void LevelGenerateTimesNotesOfAMidiFileWithSlowerSectionsAfterTheClipTimes()
	{
		// Format 0, 960 ticks per quarter note, 62.5 bpm: one tick is one millisecond.
		byte[] track = {
			0x00, 0xFF, 0x51, 0x03, 0x0E, 0xA6, 0x00,          // tempo 960000 us per quarter
			0x00, 0xF0, 0x03, 0x7E, 0x7F, 0xF7,                // sysex
			0x00, 0xC0, 0x05,                                  // program change (one data byte)
			0x87, 0x68, 0x90, 60, 90,                          // 1000: note on 60
			0x83, 0x74, 0x80, 60, 64,                          // 1500: note off 60
			0x83, 0x74, 0x90, 62, 90,                          // 2000: note on 62
			0x81, 0x7A, 62, 0,                                 // 2250: running status, velocity 0 ends it
			0x8D, 0x56, 64, 90,                                // 4000: note on 64, after the second clip time
			0x83, 0x74, 0xB0, 64, 0,                           // 4500: controller 64 (sustain) off does not end it
			0x83, 0x74, 0x90, 64, 0,                           // 5000
			0x8F, 0x50, 65, 90,                                // 7000: note on 65, after the third clip time
			0x83, 0x10, 65, 0,                                 // 7400
			0x00, 0xFF, 0x2F, 0x00 };
		MemoryStream ms = new MemoryStream();
		ms.Write(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x03, 0xC0 });
		ms.Write(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, 0, (byte)track.Length });
		ms.Write(track);
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, ms.ToArray());

		csmidi.MidiFile midi = new csmidi.MidiFile();
		midi.loadMidiFromFile(path);
		File.Delete(path);
		LevelGenerate level = new LevelGenerate();
		level.Load(midi, new float[] { 0f, 3f, 5f }, new float[] { 1f, 2f, 4f });

		Assert.Equal(4, level.m_midiNodes.Count);
		int[] pitches = { 60, 62, 64, 65 };
		// 4 s: 3 + 1 / 2; 7 s: 3 + 2 / 2 + 2 / 4. Lengths use the speed of the note's section.
		float[] times = { 1f, 2f, 3.5f, 4.5f };
		float[] durations = { 0.5f, 0.25f, 0.5f, 0.1f };
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(pitches[i], level.m_midiNodes[i].n);
			Assert.Equal(times[i], level.m_midiNodes[i].time, 3);
			Assert.Equal(durations[i], level.m_midiNodes[i].duration, 3);
		}
	}
}
