// One message for the toast strip (a mission done, a letter of the daily
// word, an item unlocked), with what the strip shows and plays.
using System;
using EvneDor.Store.Core;
using UnityEngine;

public class ToastMessageData
{
    public string text;
    public string spriteName;
    public string info;
    public Action onClick;
    public object context;
    public int controlMax;
    public int controlValue;
    public StoreItem storeItem;
    public string word;
    public AudioClip sound;

    public static ToastMessageData CreateMessage(string text, string spriteName, string info = null, Action onClick = null, object context = null, int controlMax = 0, int controlValue = 0)
    {
        return new ToastMessageData { text = text, spriteName = spriteName, info = info, onClick = onClick, context = context, controlMax = controlMax, controlValue = controlValue };
    }

    public static ToastMessageData CreateStoreItem(string text, StoreItem item, Action onClick)
    {
        return new ToastMessageData { text = text, spriteName = item.GetSpriteName(), storeItem = item, onClick = onClick };
    }

    public static ToastMessageData CreateDailyWord(string text, string word, Action onClick, AudioClip sound)
    {
        return new ToastMessageData { text = text, word = word, onClick = onClick, sound = sound };
    }
}
