// A plain stand-in for Unity's engine, not Unity itself: only the UnityEngine members that
// src/Defendor.cs calls. Its immediate-mode GUI draws text into GUILayout.screen, and the host
// hands in one pending action a call.
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public class MonoBehaviour
	{
	}

	public struct Color
	{
		public static Color white { get { return new Color(); } }
	}

	public sealed class Screen
	{
		// The stand-in's window
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUI
	{
		public static Color color { get; set; }
		public static Color contentColor { get; set; }
		public static bool changed { get; set; }
	}

	public class GUILayout
	{
		// The host's pending action: a control's text or its start, with a slider's value or null
		public static string action;
		public static float? actionValue;
		public static readonly StringBuilder screen = new StringBuilder();

		static bool horizontal;
		static string lastLabel = string.Empty;

		static void Draw(string text)
		{
			screen.Append(text).Append(horizontal ? " " : "\n");
		}

		// Takes the pending action when it is meant for this control
		static bool Take(string text, bool slider)
		{
			if (string.IsNullOrEmpty(action) || actionValue.HasValue != slider || !text.StartsWith(action, StringComparison.OrdinalIgnoreCase)) return false;
			action = null;
			GUI.changed = true;
			return true;
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			horizontal = true;
		}

		public static void EndHorizontal()
		{
			horizontal = false;
			screen.Append('\n');
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			lastLabel = text;
			Draw(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			Draw("[" + text + "]");
			return Take(text, false);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			if (Take(text, false)) value = !value;
			Draw((value ? "[x] " : "[ ] ") + text);
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			if (Take(lastLabel, true)) value = Math.Clamp(actionValue.Value, leftValue, rightValue);
			Draw(value.ToString(CultureInfo.InvariantCulture));
			return value;
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}
	}
}
