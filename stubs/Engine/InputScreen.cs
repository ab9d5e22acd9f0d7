// Stand-in for Unity's Input, KeyCode, Screen and TouchScreenKeyboard. There is no device: no key is pressed; the
// screen is a fixed 1080x1920 portrait phone at 420 dpi; a keyboard stays open until its status is set.

namespace UnityEngine
{
    public enum KeyCode { Escape = 27, H = 104 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => GetKeyDown(key);
    }

    public static class SleepTimeout { public const int SystemSetting = -2; }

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
        public enum Status { Visible, Done, Canceled }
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
