// Does the engine's part for src/Defendor.cs, and no more: adds the component, calls its Start,
// runs its OnGUI on typed actions and pulls its audio into a WAV file.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public class Engine
{
	public const int rate = 48000;
	public readonly Defendor defendor = new Defendor();
	readonly BinaryWriter wav;

	public Engine(BinaryWriter wav)
	{
		this.wav = wav;
		Call("Start");
	}

	// Unity calls these by name, whatever their access
	void Call(string name, params object[] args)
	{
		typeof(Defendor).GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(defendor, args);
	}

	// One OnGUI call with the pending action (null for a repaint); returns what it drew
	public string Gui(string action)
	{
		string[] parts = (action ?? string.Empty).Split('=');
		GUILayout.action = parts[0].Trim();
		GUILayout.actionValue = parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : null;
		GUILayout.screen.Clear();
		Call("OnGUI");
		return GUILayout.screen.ToString();
	}

	// Runs the audio device: 2 channels at 48 kHz, appended to the WAV file
	public float[] Wait(double seconds)
	{
		float[] frames = new float[(int)(seconds * rate) * 2];
		Call("OnAudioFilterRead", frames, 2);
		foreach (float f in frames) wav.Write(f);
		return frames;
	}

	// One typed line: an input event and the repaint that follows it, whose drawing is returned
	public string Act(string line)
	{
		if (line.StartsWith("wait ") && double.TryParse(line.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
		{
			Wait(seconds);
			return string.Empty;
		}
		Gui(line);
		return Gui(null);
	}

	static void Header(BinaryWriter w, int size)
	{
		w.Write("RIFF"u8);
		w.Write(38 + size);
		w.Write("WAVEfmt "u8);
		w.Write(18);
		w.Write((short)3); // 32-bit float
		w.Write((short)2);
		w.Write(rate);
		w.Write(rate * 8);
		w.Write((short)8);
		w.Write((short)32);
		w.Write((short)0);
		w.Write("data"u8);
		w.Write(size);
	}

	static void Main(string[] args)
	{
		using BinaryWriter wav = new BinaryWriter(File.Create(args[0]));
		Header(wav, 0);
		Engine engine = new Engine(wav);
		Console.Write(engine.Gui(null));
		string line;
		while ((line = Console.ReadLine()) != null) Console.Write(engine.Act(line));
		wav.Seek(0, SeekOrigin.Begin);
		Header(wav, (int)wav.BaseStream.Length - 46);
	}
}
