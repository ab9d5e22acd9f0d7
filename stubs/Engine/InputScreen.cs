// Stand-in for Unity's Input, KeyCode, Screen and TouchScreenKeyboard. There is no device: no key is pressed
// unless a test presses one with Input.PressKey (down and up in the next frame); the screen is a fixed
// 1080x1920 portrait phone at 420 dpi; a keyboard stays open until its status is set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, H = 104 }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();
        public static void PressKey(KeyCode key) => pressed[key] = Time.frameCount + 1;
        public static bool GetKeyDown(KeyCode key) => pressed.TryGetValue(key, out var f) && f == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => GetKeyDown(key);
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }
        public TouchScreenKeyboard(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int characterLimit)
        {
            this.text = text;
        }
        public string text;
        public Status status = Status.Visible;
        public bool active => status == Status.Visible;
        public bool done => status == Status.Done;
        public bool wasCanceled => status == Status.Canceled;
    }
}
