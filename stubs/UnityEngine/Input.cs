// Stand-in for the Unity engine (UnityEngine): touch, key and mouse input that the host sets for the coming frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public enum KeyCode { Escape, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public Vector3 rotationRateUnbiased { get; set; }
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouseDown, mouseUp;

        static Input()
        {
            EngineLoop.FrameEnded += EndFrame;
            EngineLoop.ResetDone += Reset;
        }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        // Host API: the state below holds for the coming frame only. A touch also moves and presses the mouse,
        // as on a device (the first touch is the mouse).
        public static void SetTouches(params Touch[] frameTouches)
        {
            touches = frameTouches ?? new Touch[0];
            if (touches.Length == 0) return;
            mousePosition = touches[0].position;
            mouseDown = touches[0].phase == TouchPhase.Began;
            mouseUp = touches[0].phase == TouchPhase.Ended;
        }

        public static void SetKeyDown(KeyCode key) => keysDown.Add(key);

        public static void SetMouse(Vector3 position, bool down, bool up)
        {
            mousePosition = position;
            mouseDown = down;
            mouseUp = up;
        }

        // Called by the frame loop after each frame: this frame's touches, key presses and clicks are over.
        internal static void EndFrame()
        {
            touches = new Touch[0];
            keysDown.Clear();
            mouseDown = mouseUp = false;
        }

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
            multiTouchEnabled = true;
            gyro.rotationRateUnbiased = Vector3.zero;
        }
    }

    public enum TouchScreenKeyboardType { DecimalPad }

    // No on-screen keyboard here: an opened keyboard is never active, so typing comes through Input's keys.
    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public string text { get; set; } = string.Empty;
        public bool active { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) =>
            new TouchScreenKeyboard { text = text ?? string.Empty };
    }
}
