/*
 * Bridges C# save and load requests to native iOS functions linked into the app, passing static
 * callback methods that native code invokes when the work finishes. LoadGame stores the caller's
 * completion action and conflict resolver in static fields, and the loaded or conflicting bytes
 * are copied out of native memory into managed arrays before reaching them. Only one load may be
 * pending at a time. SaveGame keeps its completion action in a separate static field and forwards
 * the native result to it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;

public class SFIOSSaveGame
{
    public static SFPlatformAchievementsManager.SFConflictResolutionDelegate _conflictResolutionCallback;

    private static UnityAction<byte[]> _onLoadCompletedAction;
    private static UnityAction<bool> _onSaveCompletedAction;

    [DllImport("__Internal", EntryPoint = "IOSSaveGame")]
    extern static private void IOSSaveGame([MarshalAs(UnmanagedType.LPStr)] string s, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, SFOnGameSavedDelegate saveDelegate);

    [DllImport("__Internal", EntryPoint = "IOSLoadGame")]
    extern static private void IOSLoadGame([MarshalAs(UnmanagedType.LPStr)] string s, SFOnGameLoadedDelegate callback, SFOnConflictDelegate conflictDelegate);

    public static void LoadGame(string name, UnityAction<byte[]> onLoadCompletedAction, SFPlatformAchievementsManager.SFConflictResolutionDelegate conflictResolutionCallback)
    {
        // The field is cleared only in OnSaveGameLoaded, so while it is set a load is still in
        // flight and this second request gets null at once.
        if (_onLoadCompletedAction != null)
        {
            Debug.LogError("onload called without previous load completed");
            onLoadCompletedAction(null);
            return;
        }
        _conflictResolutionCallback = conflictResolutionCallback;
        _onLoadCompletedAction = onLoadCompletedAction;

        IOSLoadGame(name, OnSaveGameLoaded, OnConflict);
    }

    private delegate int SFOnConflictDelegate(int numBytes1, System.IntPtr pbytes1, int numBytes2, System.IntPtr pbytes2);

    private delegate void SFOnGameLoadedDelegate(int numBytes, System.IntPtr pbytes);

    [MonoPInvokeCallback(typeof(SFOnConflictDelegate))]
    private static int OnConflict(int numBytes1, System.IntPtr pbytes1, int numBytes2, System.IntPtr pbytes2)
    {
        Debug.Log("C# onconflict called numByte1=" + numBytes1 + " numbytes2=" + numBytes2);
        var bytes1 = new byte[numBytes1];
        // Both versions are copied into managed arrays before the resolver runs, and its int
        // return goes back to native code.
        Marshal.Copy(pbytes1, bytes1, 0, numBytes1);

        var bytes2 = new byte[numBytes2];
        Marshal.Copy(pbytes2, bytes2, 0, numBytes2);

        if (_conflictResolutionCallback != null)
        {
            return _conflictResolutionCallback(bytes1, bytes2);
        }
        else
        {
            // With no resolver registered, 0 is returned to native code.
            return 0;
        }
    }

    [MonoPInvokeCallback(typeof(SFOnGameLoadedDelegate))]
    private static void OnSaveGameLoaded(int numBytes, System.IntPtr pbytes)
    {
        Debug.Log("c# loaded numBytes=" + numBytes);
        if (_onLoadCompletedAction == null)
        {
            return;
        }

        // Zero bytes is reported as null rather than an empty array; either way the action is
        // cleared so another load can start.
        if (numBytes == 0)
        {
            _onLoadCompletedAction(null);
            _onLoadCompletedAction = null;
        }
        else
        {
            var bytes = new byte[numBytes];
            Marshal.Copy(pbytes, bytes, 0, numBytes);
            _onLoadCompletedAction(bytes);
            _onLoadCompletedAction = null;
        }
    }

    public static void SaveGame(string name, byte[] data, UnityAction<bool> onSaveCompletedAction)
    {
        // This action is not cleared after the result arrives; the next SaveGame call overwrites
        // it.
        _onSaveCompletedAction = onSaveCompletedAction;

        Debug.Log("calling IOS save game");
        IOSSaveGame(name, data, data.Length, OnSaveGameSaved);
    }

    private delegate void SFOnGameSavedDelegate(bool result);

    [MonoPInvokeCallback(typeof(SFOnGameSavedDelegate))]
    private static void OnSaveGameSaved(bool result)
    {
        if (_onSaveCompletedAction != null)
        {
            _onSaveCompletedAction(result);
        }
    }
}
