/*
 * Each test drives a fresh Engine, whose constructor has already called Start, with audio sent to
 * Stream.Null. Act delivers a typed action in one OnGUI call and returns the repaint after it.
 * Wait pulls that many seconds of stereo frames from OnAudioFilterRead, and assertions check the
 * drawing, those frames or Defendor's fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Runs the script as the example does: Start, then OnGUI on typed actions, then its audio
public class DefendorTests
{
	/// <summary>
	/// The buffer length the defaults generate; divided by the CPU divider it gives one play in
	/// frames, e.g. 2364982 / 18.7 ≈ 126470, about 2.6 s at 48 kHz, so Wait(3) holds all of it.
	/// </summary>
	const int samples = 2364982;
	static readonly string[] defaults = { "time low 40 28", "time high 129 81", "time low delta 0 00", "time high delta 252 FC", "time high restart 1 01", "total time 512 0200", "CPU divider 18.7", "Volume 1" };
	readonly Engine engine = new Engine(new BinaryWriter(Stream.Null));

	// The last frame with sound
	static int End(float[] frames)
	{
		// Halves the last nonzero index of the interleaved stereo array to a frame; all-silent
		// input gives -1 / 2, which is 0.
		return Array.FindLastIndex(frames, f => f != 0) / 2;
	}

	[Fact]
	public void StartDrawsTheControlsAndTheGeneratedBuffer()
	{
		string screen = engine.Gui(null);
		Assert.Contains("[PLAY DEFENDER SOUND NOW!]\n[STOP!]\n[ ] Loop", screen);
		Assert.All(defaults, value => Assert.Contains(value, screen));
		Assert.Contains("Generated 2364982 samples. Screen dimensions: 800x600", screen);
	}

	[Fact]
	public void PlayPlaysTheBufferOnceAndStopSilencesIt()
	{
		engine.Act("play");
		float[] frames = engine.Wait(3);
		Assert.Equal(0.51f, frames.Max(), 4);
		Assert.InRange(End(frames), samples / 18.7 * 0.99, samples / 18.7 * 1.01);
		engine.Act("play");
		engine.Wait(1);
		engine.Act("stop");
		Assert.Equal(0, engine.defendor.bufIndex);
		Assert.DoesNotContain(engine.Wait(1), f => f != 0);
	}

	[Fact]
	public void LoopPlaysAgainAfterTheBufferEnds()
	{
		Assert.Contains("[x] Loop", engine.Act("loop"));
		engine.Act("play");
		// 3000000 / 18.7 ≈ 160428 frames lies past one play's end, so sound there shows a restart;
		// the top is the whole 4-second window.
		Assert.InRange(End(engine.Wait(4)), 3000000 / 18.7, 4 * Engine.rate);
	}

	[Fact]
	public void ASoundSliderRegeneratesTheBuffer()
	{
		FieldInfo buf = typeof(Defendor).GetField("buf", BindingFlags.Instance | BindingFlags.NonPublic);
		byte[] playing = (byte[])buf.GetValue(engine.defendor);
		byte[] before = (byte[])playing.Clone();
		// Goes to the first slider whose preceding label starts with "time low", since Take clears
		// the action once it is used.
		string screen = engine.Act("time low=48");
		Assert.Contains("time low 48 30", screen);
		Assert.Contains("Generated 2834232 samples", screen);
		// The buffer being played is left whole while the new one is written
		Assert.True(before.SequenceEqual(playing));
		Assert.NotSame(playing, buf.GetValue(engine.defendor));
	}

	[Fact]
	public void CpuDividerSetsTheSpeedAndVolumeTheLevel()
	{
		engine.Act("cpu divider=37.4");
		engine.Act("volume=0.5");
		engine.Act("play");
		float[] frames = engine.Wait(3);
		Assert.Equal(0.255f, frames.Max(), 4);
		Assert.InRange(End(frames), samples / 37.4 * 0.99, samples / 37.4 * 1.01);
	}

	[Fact]
	public void ResetBringsBackTheDefaults()
	{
		engine.Act("time low=48");
		engine.Act("cpu divider=40");
		string screen = engine.Act("reset");
		Assert.All(defaults, value => Assert.Contains(value, screen));
		Assert.Contains("Generated 2364982 samples", screen);
	}

	[Fact]
	public void ParametersThatNeverRestartFillTheBuffer()
	{
		Assert.Contains("Generated 3000000 samples", engine.Act("time high delta=0"));
	}
}
