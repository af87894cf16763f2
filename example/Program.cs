// 範例程式：扮演 Unity 的角色。建立場景、如場景載入般設定 [SerializeField] 欄位、以 SetActive 呼叫
// Awake/OnEnable、推進畫格，並送入拖曳、縮放與點擊，依序執行每項功能並印出結果。
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// Only CG02 is recorded as shown, so the locked CG02 enters the gallery through its selected
// picture, while CG03 stays out because it is locked and was never shown.
Scene scene = Scene.Build(Scene.CreateTable(), "CG02");

scene.Viewer.Initialize("CG01");
Console.WriteLine($"open: Initialize(\"CG01\"): {scene}");
scene.Viewer.Initialize("CG99");
Console.WriteLine($"open: Initialize(\"CG99\"): {scene}");

// The sprite is CG01's second picture, not one of CG03's. The tests expect a given sprite that is
// found in the gallery to win over the code.
scene.Viewer.Initialize("CG03", scene.Table[0].Sprites[1]);
Console.WriteLine($"quick show: Initialize(\"CG03\", 1920x1080): {scene}");

int frames = scene.Drag(-300f, 0f);
Console.WriteLine($"swipe: drag left, {frames} frames: {scene}");
// The first swipe made CG02's clamped picture current, which is the gallery's last. This swipe has
// nowhere to go, so the tests expect a snap-back of 0 frames.
frames = scene.Drag(-300f, 0f);
Console.WriteLine($"swipe: drag left at the last, {frames} frames: {scene}");
frames = scene.Drag(300f, 0f);
Console.WriteLine($"swipe: drag right, {frames} frames: {scene}");

scene.Current.localScale = new Vector3(2f, 2f, 1f);
// Current is now the 1920x1080 picture. At scale 2 it overflows the screen by 960 on each side and
// by 540 above and below, so the tests expect it to stop at (1920, 1080) rather than (2160, 1240),
// with no page change.
scene.Drag(1200f, 700f);
Console.WriteLine($"zoom: pinch x2, drag (1200, 700): {scene}");

// The first tap should refit the zoomed picture and keep the panel open. The second tap, at fitted
// scale, closes the panel.
scene.Viewer.ApplyClick();
Console.WriteLine($"tap: ApplyClick(): {scene}");
scene.Viewer.ApplyClick();
Console.WriteLine($"tap: ApplyClick(): {scene}");

scene.Current.anchoredPosition = new Vector2(500f, 0f);
// The second tap left the panel inactive, so this runs the viewer's OnEnable, which is expected to
// recentre the moved picture and refit all three images.
scene.Panel.SetActive(true);
Console.WriteLine($"enable: moved, then panel enabled: {scene}");

Console.WriteLine($"reopen: ShowLastCg() = {scene.Viewer.ShowLastCg()}: {scene}");

/// <summary>場景：CG管理、瀏覽視窗與其三張圖</summary>
public class Scene
{
    public List<CgEntry> Table;
    public CgManager Manager;
    public GameObject Panel;
    public UIImageController Viewer;
    public RectTransform Prev;
    public RectTransform Current;
    public RectTransform Next;

    /// <summary>
    /// 範例CG表：CG01 已解鎖(兩張)、CG02 未解鎖(兩張，索引超出範圍)、CG03 未解鎖(一張)，圖片皆為空白
    /// </summary>
    public static List<CgEntry> CreateTable()
    {
        return new List<CgEntry>
        {
            Entry("CG01", true, 0, Picture(2048, 1024), Picture(1920, 1080)),
            Entry("CG02", false, 5, Picture(1080, 1920), Picture(1024, 768)),
            Entry("CG03", false, 0, Picture(800, 600)),
        };
    }

    public static Sprite Picture(int width, int height)
    {
        return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
    }

    private static CgEntry Entry(string code, bool isUnlock, int selectedIndex, params Sprite[] sprites)
    {
        return new CgEntry { Code = code, IsUnlock = isUnlock, SelectedIndex = selectedIndex, Sprites = new List<Sprite>(sprites) };
    }

    /// <summary>
    /// 如 Unity 載入場景：畫面 1920x1080、每格 1/60 秒，先設定序列化欄位再啟用物件
    /// </summary>
    public static Scene Build(List<CgEntry> table, params string[] shownCodes)
    {
        Screen.width = 1920;
        Screen.height = 1080;
        Time.deltaTime = 1f / 60f;

        Scene scene = new Scene { Table = table, Panel = new GameObject() };
        // The panel is deactivated first so that Awake and OnEnable wait until SetActive(true)
        // below, after the private fields are filled.
        scene.Panel.SetActive(false);
        scene.Viewer = scene.Panel.AddComponent<UIImageController>();
        scene.Prev = SetField(scene.Viewer, "prevImage", ImageObject());
        scene.Current = SetField(scene.Viewer, "currentImage", ImageObject());
        scene.Next = SetField(scene.Viewer, "nextImage", ImageObject());

        GameObject managerObject = new GameObject();
        managerObject.SetActive(false);
        scene.Manager = managerObject.AddComponent<CgManager>();
        SetField(scene.Manager, "cgTable", table);
        SetField(scene.Manager, "cgPanel", scene.Panel);
        scene.Manager.ShownCgRecord.UnionWith(shownCodes);

        // The manager is enabled before the panel, so its Awake has already set CgManager.Instance
        // when the viewer's Awake and OnEnable run.
        managerObject.SetActive(true);
        scene.Panel.SetActive(true);
        return scene;
    }

    private static RectTransform ImageObject()
    {
        GameObject image = new GameObject();
        image.AddComponent<Image>();
        return image.AddComponent<RectTransform>();
    }

    private static T SetField<T>(object component, string name, T value)
    {
        // Only private instance fields are searched. GetField gives null for an unknown name, and
        // SetValue then throws.
        component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return value;
    }

    /// <summary>
    /// 拖曳目前圖片後放開(呼叫 AdjustImagePositionAndScale)，推進畫格到協程結束，回傳畫格數
    /// </summary>
    public int Drag(float x, float y)
    {
        Current.anchoredPosition += new Vector2(x, y);
        Viewer.AdjustImagePositionAndScale();
        int frames = 0;
        // The loop stops at the first frame with no coroutine left. A coroutine that yields n
        // times counts n - 1 frames, because StartCoroutine already ran it to its first yield and
        // the call that ends it returns false.
        while (PlayerLoop.RunFrame())
            frames++;
        return frames;
    }

    public override string ToString()
    {
        return $"current {Describe(Current)} scale {Current.localScale.x}, prev {Describe(Prev)}, next {Describe(Next)}, panel active {Panel.activeSelf}";
    }

    private static string Describe(RectTransform image)
    {
        Sprite sprite = image.GetComponent<Image>().sprite;
        string picture = sprite == null ? "none" : $"{sprite.texture.width}x{sprite.texture.height}";
        return $"{picture} at ({image.position.x}, {image.position.y})";
    }
}
