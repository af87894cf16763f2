/// <summary>圖片擺放位置</summary>
public enum ImageAlign
{
    /// <summary>畫面中央</summary>
    Center,
    /// <summary>畫面左側外</summary>
    LeftOffscreen,
    /// <summary>畫面右側外</summary>
    RightOffscreen
}
