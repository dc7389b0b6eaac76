/*
 * Synthesises a square-wave sound into a byte buffer by replaying a loop whose steps are costed in
 * cycles, then plays that buffer through Unity's audio filter callback. c adds each step's cost to
 * cycles, and w turns the pending cycles into that many samples at the current level, so the time
 * between signal flips sets the pitch. GenerateBuffer runs at Start and after any slider change,
 * filling nextBuf and then swapping it into buf. OnAudioFilterRead reads buf while advancing
 * bufIndex by cpuDivider per frame, so cpuDivider sets how many cycle samples make up one audio
 * frame.
 */
using UnityEngine;
using System;

public class Defendor : MonoBehaviour
{
	/// <summary>
	/// The buffer holds this many cycle samples. Generation stops once it is full, and any unused
	/// tail is zero-filled.
	/// </summary>
	const int maxLength = 3000000;

	/// <summary>
	/// This is a float so that fractional strides add up. With a stride of 18.7, frames read
	/// indices 0, 18, 37, 56 and so on.
	/// </summary>
	public float bufIndex;
	byte[] buf;
	byte[] nextBuf;
	int writeIndex;

	/// <summary>
	/// Cycles counted since the last w call, which w then turns into samples.
	/// </summary>
	int cycles;
	public float cpuDivider = 18.7f;
	float volume = 1.0f;
	bool play;
	bool loop;

	byte defaultTimeLow = 0x28;
	byte defaultTimeHigh = 0x81;
	byte timeLowDelta = 0x00;
	byte timeHighDelta = 0xFC;
	byte timeHighRestartValue = 0x01;
	ushort totalTime = 0x0200;

	string info = string.Empty;

	void Start()
	{
		buf = new byte[maxLength];
		ResetParameters ();
		GenerateBuffer();
	}

	void ResetParameters () 
	{
		defaultTimeLow = 0x28;
		defaultTimeHigh = 0x81;
		timeLowDelta = 0x00;
		timeHighDelta = 0xFC;
		timeHighRestartValue = 0x01;
		totalTime = 0x0200;		

		cpuDivider = 18.7f;
	}

	/// <summary>
	/// Each frame puts the same value on every interleaved channel. When play is off, or the end is
	/// reached without loop, the frame is silent.
	/// </summary>
	void OnAudioFilterRead(float[] outbuf, int channels)
	{
		int len = outbuf.Length;
		int j = 0;
		while(j < len)
		{
			float o = 0;
			if(loop && bufIndex >= maxLength) bufIndex = 0;
			if(bufIndex < maxLength && play)
			{
				// A byte of 0xFF gives 0.51 at full volume and 0x00 gives 0, so the output only
				// ranges from 0 up.
				o = (buf[(int)bufIndex] * 0.002f) * volume;
				bufIndex += cpuDivider;
			}

			for(int chan = 0; chan < channels; chan++)
			{
				outbuf[j++] = o;
			}
		}
	}

	void GenerateBuffer()
	{
		// Written apart and swapped in whole, as the audio thread may be reading buf meanwhile
		nextBuf = new byte[maxLength];
		writeIndex = 0;
		cycles = 0;

		byte timeLow = defaultTimeLow;
		byte timeHighOriginal = 0xFC;
		byte E = 0x00;
		byte F = 0x00;
		byte A = 0x00;
		ushort BC;
		byte signal = 0xff;
		
		while (true)
		{
			c(7);
			E = timeLow;
			c(7);
			F = defaultTimeHigh;
			while (true)
			{
				c(3);
				BC = totalTime;
				while (true)
				{				
					c(3);
					A = E;				
					// Each w call first writes the pending cycles at the current level, and the
					// next line then flips that level.
					c(6);
					w(signal); // Flip signal output value				
					signal = (byte)~signal; // flip
					if (writeIndex >= maxLength) goto writeDone;
				loopWave1:
					c(4);
					// BC counts down across both half-waves. When it reaches zero the burst ends,
					// and a start value of 0 wraps to 65535.
					BC--;
					c(4);
					if (BC == 0) break;
					c(2);
					// A start value of 0 wraps to 255, so that half-wave lasts 256 steps of 14
					// cycles each.
					A--;
					c(4);
					if (A != 0) goto loopWave1;
					
					c(6);
					w(signal); // Flip signal output value
					signal = (byte)~signal;	// flip
					if (writeIndex >= maxLength) goto writeDone;
				
					c(3);
					A = F;
				loopWave2:
					c(4);
					BC--;
					c(4);
					if (BC == 0) break;
					c(2);
					A--;
					c(4);
					if (A != 0) goto loopWave2;
				
					c(4);
				}			
				c(3);
				A = signal;
			
				c(4);
				// Since signal alternates between 0x00 and 0xFF, this makes the next burst start
				// at 0xFF.
				if(A <= 127)
				{
					c(2);
					A = (byte)~A; // flip
				}                
				c(2);
                
                c(4);       
				w(signal);
                signal = A;
                
                if (writeIndex >= maxLength) goto writeDone;


				c(4);
				c(4);

				c(5);
				E += timeLowDelta;
				c(4);
				c(4);
                c(5);
				// Bytes wrap here. With the defaults, 0x81 minus 4 per burst reaches 0x01 after 32
				// bursts.
				F += timeHighDelta;
				c(6);
				c(4);
			
				if (F != timeHighRestartValue) continue;				
				c(4);
				c(4);
				if (timeHighOriginal == 0x00) goto writeDone;
				c(4);
				c(5);
				// This adds 0xFC, which steps 0x28 down by 4, so the default timeLow reaches 0
				// after 10 passes. If F never equals the restart value, only the buffer-full
				// checks end generation.
				timeLow += timeHighOriginal;
				c(4);
				if (timeLow != 0x00) break;
				goto writeDone;
			}
		}
		
		writeDone:

		A = 0;
		
		info = String.Format("Generated {0} samples. Screen dimensions: {1}x{2}", writeIndex, Screen.width, Screen.height);

		while(writeIndex < maxLength)
		{
			nextBuf[writeIndex++] = 0;
		}
		// buf is replaced by a single reference assignment, so playback reads either the whole old
		// array or the whole new one.
		buf = nextBuf;
		
	}

	void c(int add)
	{
		cycles += add;
	}
	
	void w(byte b)
	{
		for(int i = 0; i < cycles; i++)
		{
			// Samples beyond maxLength are dropped, but cycles is still reset.
			if(writeIndex < maxLength) nextBuf[writeIndex++] = b;
		}
		cycles = 0;
	}

	void OnGUI()
	{
		GUILayout.Space(10);
		GUILayout.Label("Defender Boot Sound Emulator");
		GUILayout.Label("By Riley Hart and Morgan Vale 2015");
		GUILayout.Label("Original by Casey North and Jordan Pike 1980");
		GUILayout.Label("Use for whatever you want, please let me know if you use it (dev at mail.example)");
		if (GUILayout.Button("PLAY DEFENDER SOUND NOW!", GUILayout.Height(40)))
		{
			bufIndex = 0;
			play = true;
		}
		if (GUILayout.Button("STOP!", GUILayout.Height(40)))
		{
			bufIndex = 0;
			play = false;
		}
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		loop = GUILayout.Toggle (loop, "Loop");
		GUILayout.EndHorizontal ();

		GUI.color = Color.white;
		GUI.contentColor = Color.white;
		// Clearing this here means only the controls below it decide whether to regenerate.
		GUI.changed = false;

		defaultTimeLow = ByteSlider ("time low", defaultTimeLow);
		defaultTimeHigh = ByteSlider ("time high", defaultTimeHigh);
		timeLowDelta = ByteSlider ("time low delta", timeLowDelta);
		timeHighDelta = ByteSlider ("time high delta", timeHighDelta);
		timeHighRestartValue = ByteSlider ("time high restart", timeHighRestartValue);
		// The slider's maximum is the default 0x0200, so it can only shorten bursts.
		totalTime = Slider16bit ("total time", 0x0200, totalTime);

		// CPU
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("CPU divider");
		cpuDivider = GUILayout.HorizontalSlider (cpuDivider, 1.0f, 100.0f);
		GUILayout.EndHorizontal ();

		if (GUILayout.Button ("reset")) 
		{
			ResetParameters();
		}

		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Volume");
		volume = GUILayout.HorizontalSlider (volume, 0.0f, 1.0f);
		GUILayout.EndHorizontal ();

		// Regenerates the whole buffer in OnGUI whenever a slider changes; playback reads the old one
		// until the new one is done.
		if(GUI.changed) GenerateBuffer();

		GUILayout.Label(info);
	}

	byte ByteSlider(string label, byte value)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label, GUILayout.Width(100));
		// The float slider value is truncated when it is cast to byte.
		value = (byte)GUILayout.HorizontalSlider(value, 0x00, 0xFF, GUILayout.Width(300));
		GUILayout.Label(value.ToString("X2"));
		GUILayout.EndHorizontal();
		return value;
	}

	ushort Slider16bit(string label, ushort maxValue, ushort value)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label, GUILayout.Width(100));
		value = (ushort)GUILayout.HorizontalSlider(value, 0x0000, maxValue, GUILayout.Width(300));
		GUILayout.Label(value.ToString("X4"));
		GUILayout.EndHorizontal();
		return value;
	}

}
