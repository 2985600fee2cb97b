// Stand-in for the MAT install-attribution SDK (MATBinding): each call is logged.
using UnityEngine;

public static class MATBinding
{
    public static void Init(string advertiserId, string conversionKey) => Debug.Log("MAT: init");
    public static void SetPackageName(string packageName) => Debug.Log("MAT: package name " + packageName);
    public static void SetDelegate(bool enable) => Debug.Log("MAT: delegate " + enable);
    public static void MeasureSession() => Debug.Log("MAT: measure session");
}
