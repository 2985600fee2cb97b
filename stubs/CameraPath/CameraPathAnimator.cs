// Stand-in for the camera path asset (CameraPathAnimator, CameraPath): the path is content and absent, so it plays as an
// empty path that reaches its end its length in seconds after Play and then raises its looped event. Its points and its
// length are plain data.
using System;
using System.Collections.Generic;
using UnityEngine;

[BlankPlaceholder]
public class CameraPathAnimator : MonoBehaviour
{
    CameraPath path;
    bool playing;
    float endTime;

    /// <summary>How long the path plays, in seconds of game time; content may set it. The default outlasts the board's
    /// set-up under the intro: its tiles find their neighbours 0.1 s after they are laid.</summary>
    public float length = 0.3f;

    public event Action AnimationLoopedEvent;

    public CameraPath cameraPath => path ?? (path = new CameraPath(transform));

    public void Play()
    {
        playing = true;
        endTime = Time.time + length;
    }

    public void Stop() => playing = false;

    void Update()
    {
        if (!playing || Time.time < endTime) return;
        playing = false;
        AnimationLoopedEvent?.Invoke();
    }
}

public class CameraPath
{
    readonly Transform transform;
    readonly List<CameraPathControlPoint> points = new List<CameraPathControlPoint>();

    public CameraPathOrientationList orientationList = new CameraPathOrientationList();

    internal CameraPath(Transform transform) { this.transform = transform; }

    /// <summary>The point at the index; a point the absent path lacks is made at the path's origin.</summary>
    public CameraPathControlPoint GetPoint(int index)
    {
        while (points.Count <= index) points.Add(new CameraPathControlPoint(transform));
        return points[index];
    }
}

public class CameraPathControlPoint
{
    readonly Transform space;
    public Vector3 localPosition;

    internal CameraPathControlPoint(Transform space) { this.space = space; }

    public Vector3 worldPosition => space != null ? space.TransformPoint(localPosition) : localPosition;
}

public class CameraPathOrientation
{
    public Quaternion rotation = Quaternion.identity;
}

public class CameraPathOrientationList
{
    readonly List<CameraPathOrientation> orientations = new List<CameraPathOrientation>();

    public CameraPathOrientation this[int index]
    {
        get
        {
            while (orientations.Count <= index) orientations.Add(new CameraPathOrientation());
            return orientations[index];
        }
    }
}
