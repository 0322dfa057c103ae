/*
 * Records the last message's key and color on the shared instance and logs them through Debug.Log.
 */
using System;
using UnityEngine;

public class TextGUI : MonoBehaviour
{
    public enum Colors
    {
        Red
    }

    public static TextGUI instance;

    // The message that the GUI shows.
    public string messageKey;
    public Colors messageColor;

    public void ShowMessage(string key, Colors color, Action onClose)
    {
        messageKey = key;
        messageColor = color;
        Debug.Log("MESSAGE (" + color + "): " + key);
    }
}
