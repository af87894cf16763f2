// 替身(stand-in)：代替 Unity 引擎的 UnityEngine，只含本專案呼叫的成員，讓程式能在 .NET 上執行。
// 不是 Unity：沒有繪圖與輸入，由主程式(host)設定畫面大小與 deltaTime，並以 PlayerLoop.RunFrame() 推進畫格。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>畫面大小，由主程式設定</summary>
    public static class Screen
    {
        /// <summary>
        /// These are settable so the host can choose the screen size, whereas in Unity Screen.width
        /// and height are read-only and report the actual display.
        /// </summary>
        public static int width { get; set; }
        public static int height { get; set; }
    }

    /// <summary>每格時間，由主程式設定</summary>
    public static class Time
    {
        /// <summary>
        /// Set by the host and fixed across frames, whereas in Unity deltaTime is read-only and
        /// measured for each frame.
        /// </summary>
        public static float deltaTime { get; set; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        /// <summary>容許浮點誤差的相等比較</summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        /// <summary>線性插值，t 夾限在 0~1</summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite
    {
        public Texture2D texture { get; private set; }

        /// <summary>只保留貼圖；rect 與 pivot 沒有呼叫者讀取</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>物件啟用時呼叫元件的 Awake(僅一次)與 OnEnable(每次啟用)</summary>
    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();
        private readonly HashSet<Component> awoken = new HashSet<Component>();

        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (activeSelf)
                Enable(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;
            // Deactivating only clears the flag and calls no OnDisable, whereas Unity calls
            // OnDisable on each enabled component.
            activeSelf = value;
            if (value)
            {
                foreach (Component component in components.ToList())
                    Enable(component);
            }
        }

        private void Enable(Component component)
        {
            if (awoken.Add(component))
                Call(component, "Awake");
            Call(component, "OnEnable");
        }

        private static void Call(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>執行到第一個 yield，之後每格由 PlayerLoop.RunFrame() 推進一步</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever a coroutine yields counts as one frame here, whereas Unity honours yielded
            // instructions such as WaitForSeconds, which can span many frames.
            if (routine.MoveNext())
                PlayerLoop.Running.Add(routine);
        }
    }

    /// <summary>不是 Unity 的 API：主程式每格呼叫 RunFrame()，代替引擎的畫格迴圈</summary>
    public static class PlayerLoop
    {
        internal static readonly List<IEnumerator> Running = new List<IEnumerator>();

        /// <summary>推進一格所有協程，還有協程在跑時回傳 true</summary>
        public static bool RunFrame()
        {
            foreach (IEnumerator routine in Running.ToList())
            {
                if (!routine.MoveNext())
                    Running.Remove(routine);
            }
            return Running.Count > 0;
        }
    }

    /// <summary>
    /// 畫面空間覆蓋(Screen Space - Overlay)畫布上、錨點在畫面中央的 RectTransform：
    /// position = 畫面中央 + anchoredPosition
    /// </summary>
    public class RectTransform : Component
    {
        private float z;

        public Vector2 anchoredPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector2 sizeDelta { get; set; }

        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        public Vector3 position
        {
            get => new Vector3(Screen.width / 2f + anchoredPosition.x, Screen.height / 2f + anchoredPosition.y, z);
            set
            {
                anchoredPosition = new Vector2(value.x - Screen.width / 2f, value.y - Screen.height / 2f);
                z = value.z;
            }
        }
    }
}
