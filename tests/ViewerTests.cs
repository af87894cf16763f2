/*
 * Each test gets its own Scene, since xUnit builds a new ViewerTests for every test, and drives
 * the viewer through the same calls the example makes. Sprites are checked by reference with
 * Assert.Same, and positions in screen pixels around the centre (960, 540). Logged captures what
 * Debug.Log prints by redirecting Console.Out, which works because the stub's Debug.Log writes to
 * the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// 場景與 CgManager.Instance 為靜態共用，測試需依序執行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>經由範例的場景測試每項功能，以及功能所依賴的規則</summary>
public class ViewerTests
{
    private readonly Scene scene = Scene.Build(Scene.CreateTable(), "CG02");

    private Sprite CgSprite(int entry, int index)
    {
        return scene.Table[entry].Sprites[index];
    }

    private static Sprite SpriteOf(RectTransform image)
    {
        return image.GetComponent<Image>().sprite;
    }

    /// <summary>
    /// Console.Out is restored in finally, so an action that throws cannot leave later tests
    /// writing into this buffer.
    /// </summary>
    private static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void Initialize_OpensAtTheCodeWithItsNeighboursFitted()
    {
        scene.Viewer.Initialize("CG01");

        Assert.Null(SpriteOf(scene.Prev));
        Assert.Same(CgSprite(0, 0), SpriteOf(scene.Current));
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Next));
        // For the 2048x1024 picture the expected scale is the smaller of 1920/2048 = 0.9375 and
        // 1080/1024 ≈ 1.055, so the whole picture fits the screen.
        Assert.Equal(0.9375f, scene.Current.localScale.x);
        Assert.Equal(960f, scene.Current.position.x);
        // 2880 is 960 + 1920, meaning the next picture waits one screen width to the right of
        // centre.
        Assert.Equal(2880f, scene.Next.position.x);
    }

    [Fact]
    public void Initialize_WithASprite_OpensAtIt()
    {
        scene.Viewer.Initialize("CG01", CgSprite(1, 1));

        Assert.Same(CgSprite(1, 1), SpriteOf(scene.Current));
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Prev));
    }

    [Fact]
    public void ShowLastCg_RegathersAndOpensTheLastPicture()
    {
        scene.Viewer.Initialize("CG01");
        // With the record cleared, locked CG02 drops out, so the last gathered picture is CG01's
        // second and nothing follows it.
        scene.Manager.ShownCgRecord.Clear();

        Assert.True(scene.Viewer.ShowLastCg());
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Current));
        Assert.Null(SpriteOf(scene.Next));
    }

    [Fact]
    public void OnEnable_FitsAllThreeImages()
    {
        scene.Viewer.Initialize("CG01", CgSprite(0, 1));
        foreach (RectTransform image in new[] { scene.Prev, scene.Current, scene.Next })
        {
            image.localScale = new Vector3(3f, 3f, 1f);
            image.anchoredPosition = new Vector2(100f, 100f);
        }

        scene.Panel.SetActive(false);
        scene.Panel.SetActive(true);

        Assert.Equal(0.9375f, scene.Prev.localScale.x);
        Assert.Equal(-960f, scene.Prev.position.x);
        Assert.Equal(1f, scene.Current.localScale.x);
        Assert.Equal(new Vector3(960f, 540f, 0f), scene.Current.position);
        // The same fit gives 1 for the 1920x1080 current picture and, for the 1024x768 next
        // picture, min(1920/1024, 1080/768) = 1.40625.
        Assert.Equal(1.40625f, scene.Next.localScale.x);
        Assert.Equal(2880f, scene.Next.position.x);
    }

    [Fact]
    public void Swipe_SlidesToTheNextOverFramesAndBack()
    {
        scene.Viewer.Initialize("CG01");

        Assert.Equal(14, scene.Drag(-300f, 0f));
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Current));
        Assert.Equal(960f, scene.Current.position.x);

        Assert.Equal(14, scene.Drag(300f, 0f));
        Assert.Same(CgSprite(0, 0), SpriteOf(scene.Current));
    }

    [Fact]
    public void Adjust_KeepsAZoomedPictureOnScreenWithoutPaging()
    {
        scene.Viewer.Initialize("CG01", CgSprite(0, 1));
        scene.Current.localScale = new Vector3(2f, 2f, 1f);

        Assert.Equal(0, scene.Drag(1200f, 700f));
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Current));
        // Scale 2 makes the picture 3840x2160, leaving 960 by 540 of overflow each way, so the
        // drag of (1200, 700) ends at (960 + 960, 540 + 540).
        Assert.Equal(new Vector3(1920f, 1080f, 0f), scene.Current.position);

        // 縮小到比畫面小 → 置中
        scene.Current.localScale = new Vector3(0.5f, 0.5f, 1f);
        scene.Drag(-300f, 100f);
        Assert.Equal(new Vector3(960f, 540f, 0f), scene.Current.position);
    }

    [Fact]
    public void ApplyClick_RefitsAZoomedPictureThenClosesThePanel()
    {
        scene.Viewer.Initialize("CG01");
        scene.Current.localScale = new Vector3(2f, 2f, 1f);

        scene.Viewer.ApplyClick();
        Assert.Equal(0.9375f, scene.Current.localScale.x);
        Assert.True(scene.Panel.activeSelf);

        scene.Viewer.ApplyClick();
        Assert.False(scene.Panel.activeSelf);
    }

    [Fact]
    public void Gallery_HasUnlockedEntriesWhole_ShownLockedOnesBySelectedPicture_AndNoOthers()
    {
        // CG02 的索引 5 超出範圍 → 夾限為最後一張；CG03 未顯示過 → 不在清單中
        scene.Viewer.Initialize("CG02");

        // The gallery order is CG01's two pictures and then CG02's clamped one, so CG01's second
        // picture comes just before it.
        Assert.Same(CgSprite(0, 1), SpriteOf(scene.Prev));
        Assert.Same(CgSprite(1, 1), SpriteOf(scene.Current));
        Assert.Null(SpriteOf(scene.Next));
    }

    [Fact]
    public void Initialize_WithASpriteNotInTheGallery_FallsBackToTheCode()
    {
        scene.Viewer.Initialize("CG02", Scene.Picture(10, 10));

        Assert.Same(CgSprite(1, 1), SpriteOf(scene.Current));
    }

    [Fact]
    public void Initialize_ErrorsAreLoggedAndChangeNothing()
    {
        scene.Viewer.Initialize("CG01");
        Assert.Contains("[Error]Cannot find code CG99", Logged(() => scene.Viewer.Initialize("CG99")));
        Assert.Same(CgSprite(0, 0), SpriteOf(scene.Current));

        // Building a second scene runs another CgManager.Awake, so CgManager.Instance now names
        // this scene's manager. Its table holds only CG03, which is locked and was never shown.
        Scene empty = Scene.Build(new List<CgEntry> { scene.Table[2] });
        Assert.Contains("[Error]Failed to gather CGs.", Logged(() => empty.Viewer.Initialize("CG03")));
        Assert.Null(SpriteOf(empty.Current));
        Assert.False(empty.Viewer.ShowLastCg());
    }

    [Fact]
    public void Swipe_SnapsBackAtEitherEndAndUnderTheThreshold()
    {
        scene.Viewer.Initialize("CG01");
        // At the first picture, a rightward drag and a 150-pixel leftward drag both snap back
        // without a slide.
        Assert.Equal(0, scene.Drag(300f, 0f));
        Assert.Equal(0, scene.Drag(-150f, 0f));
        Assert.Same(CgSprite(0, 0), SpriteOf(scene.Current));
        Assert.Equal(960f, scene.Current.position.x);

        scene.Viewer.Initialize("CG02");
        Assert.Equal(0, scene.Drag(-300f, 0f));
        Assert.Same(CgSprite(1, 1), SpriteOf(scene.Current));
        Assert.Equal(960f, scene.Current.position.x);
    }
}
