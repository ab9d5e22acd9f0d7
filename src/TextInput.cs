/*
 * Opens the touch-screen keyboard with a placeholder and reports the result: onEnd gets null if
 * the input is cancelled, the text when it is done, and nothing if the keyboard closes any other
 * way.
 */
using Norvenex.GameLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextInput
{
    public static IEnumerator GetText(string placeholder, Action<string> onEnd)
    {
        var tk = new TouchScreenKeyboard("", TouchScreenKeyboardType.Default, false, false, false, false, placeholder, 512);
        while (tk.active)
        {
            // While the text is over 160 characters, one character is dropped per frame.
            if (tk.text.Length > 160)
                tk.text = tk.text.Remove(tk.text.Length - 1);
            yield return null;
        }

        if (tk.wasCanceled && onEnd != null)
        {
            onEnd(null);
            yield break;
        }

        if (tk.done && onEnd != null)
            onEnd(tk.text);
    }
}
