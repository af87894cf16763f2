/*
 * Runs a swipeable image gallery built from three image slots: previous, current and next.
 * Initialize or ShowLastCg rebuilds spriteCollection from CgManager's entries and picks
 * currentIndex. ReassignImages then loads the neighbouring sprites into the slots, repositions
 * them and fits each one to the screen. AdjustImagePositionAndScale either starts a slide
 * coroutine, when an unzoomed image has been dragged far enough sideways, or pulls the current
 * image back inside the screen. The slide coroutines share currentIndex and the isOnSlide flag
 * with it. ApplyClick resets a zoomed image to its fitted scale, or hides the panel when it is
 * already fitted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class UIImageController : MonoBehaviour
{
    /// <summary>
    /// The slots form a carousel: a fitted prev waits one screen width to the left and next one to
    /// the right, so a slide only moves current and one neighbour by a screen width.
    /// </summary>
    [SerializeField] private RectTransform prevImage;
    [SerializeField] private RectTransform currentImage;
    [SerializeField] private RectTransform nextImage;
    
    /// <summary>更新用資源List</summary>
    private List<CgEntry> cgEntries = new List<CgEntry>();
    
    /// <summary>顯示順序清單</summary>
    private List<Sprite> spriteCollection = new List<Sprite>();
    
    /// <summary>切換圖片所需時間</summary>
    [SerializeField] private float slideDuration = 0.25f;
    
    /// <summary>滑動到下一張所需之滑動量</summary>
    [SerializeField] private float slideThresholdRate = 0.1f;
    
    private float initialScaleRatio;

    /// <summary>
    /// Indexes spriteCollection. The slide coroutines change it by exactly one, and only when a
    /// neighbouring sprite exists.
    /// </summary>
    private int currentIndex = 0;
    /// <summary>
    /// True from the first frame of a slide until ReassignImages has run, which blocks a second
    /// slide and the position clamp in AdjustImagePositionAndScale.
    /// </summary>
    private bool isOnSlide { get; set; } = false;

    private void OnEnable()
    {
        FitAllImageToScreen();
    }

    /// <summary>
    /// UI縮放使用，設定圖像縮放讓圖像完整縮放進畫面(類似semi fill的效果)
    /// 實作由chatgpt產生
    /// </summary>
    private void FitAllImageToScreen()
    {
        // Each call recomputes its slot's scale from that slot's own texture, so slots holding
        // images of different sizes each get their own fit.
        FitImageToScreen(currentImage, ImageAlign.Center);
        FitImageToScreen(prevImage, ImageAlign.LeftOffscreen);
        FitImageToScreen(nextImage, ImageAlign.RightOffscreen);
    }


    /// <summary>
    /// Fits the texture inside the screen by the smaller axis ratio. For a 1920x1080 screen and a
    /// 3840x1080 texture, scaleX is 0.5 and scaleY is 1, so the scale is 0.5 and the image shows at
    /// 1920x540. An empty slot is left untouched.
    /// </summary>
    private void FitImageToScreen(RectTransform rectImage, ImageAlign align)
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        Sprite sprite = rectImage.GetComponent<Image>().sprite;
        if (sprite == null)
            return;

        float imgWidth = sprite.texture.width;
        float imgHeight = sprite.texture.height;
        float scaleX = screenWidth / imgWidth;
        float scaleY = screenHeight / imgHeight;

        // 記錄初始比例
        initialScaleRatio = Mathf.Min(scaleX, scaleY);

        rectImage.localScale = new Vector3(initialScaleRatio, initialScaleRatio, 1);
        // sizeDelta matches the texture's pixel size, so localScale alone decides the size on
        // screen, and IsImageAtInitialScale can compare against that scale.
        rectImage.sizeDelta = new Vector2(imgWidth, imgHeight);

        float targetX = screenWidth / 2f;

        switch (align)
        {
            case ImageAlign.LeftOffscreen:
                targetX = -screenWidth / 2f;
                break;
            case ImageAlign.RightOffscreen:
                targetX = screenWidth * 1.5f;
                break;
            case ImageAlign.Center:
            default:
                targetX = screenWidth / 2f;
                break;
        }

        // Writes position in screen pixels, overriding the anchoredPosition that ReassignImages
        // just set for slots that hold a sprite.
        rectImage.position = new Vector3(
            targetX,
            screenHeight / 2f,
            rectImage.position.z
        );
    }
    
    /// <summary>
    /// Recomputes the fitted scale rather than storing it, so the result follows the current sprite
    /// and the screen size. An empty slot counts as fitted only at scale 1.
    /// </summary>
    public bool IsImageAtInitialScale()
    {
        float expectedScale = GetExpectedScale(currentImage);

        float currentScaleX = currentImage.localScale.x;
        float currentScaleY = currentImage.localScale.y;

        return Mathf.Approximately(currentScaleX, expectedScale) &&
               Mathf.Approximately(currentScaleY, expectedScale);
    }

    private float GetExpectedScale(RectTransform rectImage)
    {
        Sprite sprite = rectImage.GetComponent<Image>().sprite;
        if (sprite == null)
            return 1f;

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        float imgWidth = sprite.texture.width;
        float imgHeight = sprite.texture.height;

        float scaleX = screenWidth / imgWidth;
        float scaleY = screenHeight / imgHeight;

        return Mathf.Min(scaleX, scaleY);
    }


    
    /// <summary>
    /// 限制圖片在畫面工作區，當圖像過大時，設為貼齊邊緣
    /// 實作由chatgpt產生
    /// </summary>
    public void AdjustImagePositionAndScale()
    {
        // Displayed size is rect size times scale, and the edge tests assume a centred pivot.
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        // 計算當前圖塊實際顯示的尺寸（考慮縮放值）
        float imageWidth = currentImage.rect.width * currentImage.localScale.x;
        float imageHeight = currentImage.rect.height * currentImage.localScale.y;

        // 取得當前圖像位置（假設錨點為中心）
        Vector3 pos = currentImage.position;

        // 計算每個方向邊緣是否超出螢幕
        float leftEdge = pos.x - imageWidth / 2f;
        float rightEdge = pos.x + imageWidth / 2f;
        float topEdge = pos.y + imageHeight / 2f;
        float bottomEdge = pos.y - imageHeight / 2f;

        bool isOutLeft = leftEdge < 0;
        bool isOutRight = rightEdge > screenWidth;
        bool isOutTop = topEdge > screenHeight;
        bool isOutBottom = bottomEdge < 0;

        bool isAtInitialScale = IsImageAtInitialScale();

        // A positive deltaX means the image was dragged right. On a 1920-wide screen the threshold
        // is 192, so a centre at 1200 gives a deltaX of 240 and shows the previous image.
        float deltaX = pos.x - screenWidth / 2f;

        float threshold = screenWidth * slideThresholdRate;

        if (isAtInitialScale && Mathf.Abs(deltaX) > threshold)
        {
            if (deltaX > 0)
            {
                // 往左滑（顯示前一張）
                if (currentIndex > 0)
                {
                    // Returns even while a slide is running, so the clamp below never fights the
                    // animation.
                    if(!isOnSlide)
                        StartCoroutine(SlideToPrevious());
                    return;
                }
            }
            else
            {
                // 往右滑（顯示下一張）
                if (currentIndex < spriteCollection.Count - 1)
                {
                    if (!isOnSlide)
                        StartCoroutine(SlideToNext());
                    return;
                }
            }
        }
        
        // Reached when zoomed, when the drag is under the threshold, or at either end of the
        // collection, where the image is pulled back instead of sliding.
        Vector3 targetPos = pos;

        // When both edges are outside the screen, the zoomed image already covers it and x is
        // kept, which allows panning.
        if (imageWidth < screenWidth)
        {
            // 縮放後小於螢幕寬度 → 置中
            targetPos.x = screenWidth / 2f;
        }
        else if (isOutRight && !isOutLeft)
        {
            // 左側在畫面內，右側出界 → 將左邊對齊畫面左側
            targetPos.x = imageWidth / 2f;
        }
        else if (!isOutRight && isOutLeft)
        {
            // 右側在畫面內，左側出界 → 將右邊對齊畫面右側
            targetPos.x = screenWidth - imageWidth / 2f;
        }


        // 垂直方向同理
        if (!isAtInitialScale)
        {
            if (imageHeight < screenHeight)
            {
                // 縮放後小於螢幕高度 → 置中
                targetPos.y = screenHeight / 2f;
            }
            else if (isOutTop && !isOutBottom)
            {
                targetPos.y = imageHeight / 2f;
            }
            else if (!isOutTop && isOutBottom)
            {
                targetPos.y = screenHeight - imageHeight / 2f;
            }
        }
        else
        {
            targetPos.y = screenHeight / 2f;
        }

        // 套用修正後的位置
        currentImage.position = targetPos;
    }


    /// <summary>
    /// 滑走下一張
    /// </summary>
    /// <returns></returns>
    private IEnumerator SlideToNext()
    {
        // StartCoroutine runs this up to its first yield at once, so isOnSlide is already true
        // when AdjustImagePositionAndScale returns.
        if (isOnSlide || currentIndex >= spriteCollection.Count - 1)
            yield break;

        isOnSlide = true;
        float elapsed = 0f;
        float screenWidth = Screen.width;

        // Starts from the dragged position, so the slide continues the drag instead of jumping
        // back to centre.
        Vector2 startCurr = currentImage.anchoredPosition;
        Vector2 startNext = nextImage.anchoredPosition;

        Vector2 targetCurr = startCurr + new Vector2(-screenWidth, 0);
        Vector2 targetNext = startNext + new Vector2(-screenWidth, 0);

        // With slideDuration at 0 the loop never runs and the index changes on the same frame.
        while (elapsed < slideDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / slideDuration);
            currentImage.anchoredPosition = Vector2.Lerp(startCurr, targetCurr, t);
            nextImage.anchoredPosition = Vector2.Lerp(startNext, targetNext, t);
            yield return null;
        }

        // Slide 結束後更新圖像並重置位置
        currentIndex++;
        // Moving the sprites one slot and snapping the slots back makes the step look seamless.
        ReassignImages();
        isOnSlide = false;
    }

    /// <summary>
    /// 滑走前一張
    /// </summary>
    /// <returns></returns>
    private IEnumerator SlideToPrevious()
    {
        if (isOnSlide || currentIndex <= 0)
            yield break;
        isOnSlide = true;

        float elapsed = 0f;
        float screenWidth = Screen.width;
        Vector2 startCurr = currentImage.anchoredPosition;
        Vector2 startPrev = prevImage.anchoredPosition;

        Vector2 targetCurr = startCurr + new Vector2(screenWidth, 0);
        Vector2 targetPrev = startPrev + new Vector2(screenWidth, 0);

        while (elapsed < slideDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / slideDuration);
            currentImage.anchoredPosition = Vector2.Lerp(startCurr, targetCurr, t);
            prevImage.anchoredPosition = Vector2.Lerp(startPrev, targetPrev, t);
            yield return null;
        }

        // Slide 結束後更新圖像並重置位置
        currentIndex--;
        ReassignImages();
        isOnSlide = false;
    }

    /// <summary>
    /// 切換圖像時呼叫，重新設定圖像陣列與位置
    /// </summary>
    private void ReassignImages()
    {
        // Callers in this class reach here only with a non-empty collection. Only the upper bound
        // is clamped.
        if (currentIndex >= spriteCollection.Count)
        {
            currentIndex = spriteCollection.Count - 1;
        }
    
        // At either end the missing neighbour gets a null sprite. FitImageToScreen then skips it,
        // so it stays at its one-screen offset.
        Sprite prevSprite = (currentIndex > 0) ? spriteCollection[currentIndex - 1] : null;
        Sprite currSprite = spriteCollection[currentIndex];
        Sprite nextSprite = (currentIndex < spriteCollection.Count - 1)
            ? spriteCollection[currentIndex + 1]
            : null;
    
        prevImage.GetComponent<Image>().sprite = prevSprite;
        currentImage.GetComponent<Image>().sprite = currSprite;
        nextImage.GetComponent<Image>().sprite = nextSprite;
    
        float screenWidth = Screen.width;
    
        prevImage.anchoredPosition = new Vector2(-screenWidth, 0);
        currentImage.anchoredPosition = Vector2.zero;
        nextImage.anchoredPosition = new Vector2(screenWidth, 0);
        
        // Fitting runs after the sprites are assigned, because it reads each slot's sprite.
        FitAllImageToScreen();
    }

    /// <summary>
    /// 打開視窗時的初始化動作
    /// </summary>
    /// <param name="currentCgCode"></param>
    /// <param name="currentSprite"></param>
    public void Initialize(string currentCgCode, Sprite currentSprite = null)
    {
        isOnSlide = false;
        // Rebuilds the collection on every open, so newly unlocked or shown CGs appear.
        if (!GatherGallery())
        {
            Gkit.Log($"[Error]Failed to gather CGs.");
            return;
        }

        /* 快捷鍵快速展示功能 */
        /*
         * currentSprite 不為null時，會打開與其對應的CG頁面
         */
        if (currentSprite != null)
        {
            // IndexOf finds the first match. A sprite that is not in the collection falls through
            // to the lookup by code.
            int index = spriteCollection.IndexOf(currentSprite);
            if (index >= 0)
            {
                currentIndex = index;
                ReassignImages();
                return;
            }
        }
        
        /* 一般功能 */
        /*
         * 從cgEnties尋找指定code，一個code的cg會有多張，因此取其目前顯示中的項目
         * 接著跟我們將整個cg記錄對應到spriteCollection找出目前顯示中的cg實際位置
         */
        //從 cgEntries 找出指定 code
        var entry = cgEntries.FirstOrDefault(e => e.Code == currentCgCode);
        if (entry == null || entry.Sprites.Count == 0)
        {
            Gkit.Log($"[Error]Cannot find code {currentCgCode}");
            return;
        }
        
        // entry.SelectedIndex要顯示的項目，夾限在0~SpriteCount-1，避免超出順序log
        Sprite sprite  = entry.Sprites[Mathf.Clamp(entry.SelectedIndex, 0, entry.Sprites.Count - 1)];
        
        //找出在 spriteCollection 中的位置作為 currentIndex
        currentIndex = Mathf.Max(0, spriteCollection.IndexOf(sprite));
        // A sprite missing from the collection gives -1, which Max turns into 0, the first image.
        ReassignImages();
    }

    /// <summary>
    /// 取得目前圖像陣列
    /// </summary>
    /// <returns></returns>
    private bool GatherGallery()
    {
        // Order follows cgEntries, so the gallery sequence is the entries' order with each entry's
        // sprites kept together.
        cgEntries = CgManager.Instance.BuildCgEntries();

        //整理顯示的順序陣列，已實裝的顯示整個陣列，未實裝的項目顯示指定項目
        spriteCollection.Clear();
        foreach (var entry in cgEntries)
        {
            if (entry.IsUnlock)
            {
                // An unlocked entry adds all of its sprites. A locked entry recorded in
                // ShownCgRecord adds only its selected sprite, and other entries add none.
                spriteCollection.AddRange(entry.Sprites);
            }
            else if (CgManager.Instance.ShownCgRecord.Contains(entry.Code))
            {
                Sprite s = entry.Sprites[Mathf.Clamp(entry.SelectedIndex, 0, entry.Sprites.Count - 1)];
                if (s != null)
                {
                    spriteCollection.Add(s);
                }
            }
        }

        return spriteCollection.Count > 0;
    }

    /// <summary>
    /// 快速打開最後一張
    /// </summary>
    /// <returns></returns>
    public bool ShowLastCg()
    {
        // The returned flag is ignored here, and the Any check below tests the same condition.
        GatherGallery();
        if (!spriteCollection.Any())
            return false;
        
        currentIndex = spriteCollection.Count - 1;
        isOnSlide = false;

        ReassignImages();
        return true;
    }

    /// <summary>
    /// 點擊畫面，用於觸發事件
    /// 點擊畫面中可以的地方會根據狀況觸發動作，不可以的地方也不會產生任何效果
    /// 因此戳到什麼地方都會被視為點擊
    /// </summary>
    public void ApplyClick()
    {
        //未調整到初始比例 → 設定成初始比例
        if (!IsImageAtInitialScale())
        {
            // Restores the fitted scale and centre of all three slots. The next click then closes
            // the panel.
            FitAllImageToScreen();
            return;
        }
        
        //初始比例 → 關閉視窗
        CgManager.Instance.HidePanel();
    }
}
