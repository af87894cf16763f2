using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>單一CG代碼的資料</summary>
[Serializable]
public class CgEntry
{
    /// <summary>CG代碼</summary>
    public string Code;

    /// <summary>此代碼的所有圖片</summary>
    public List<Sprite> Sprites = new List<Sprite>();

    /// <summary>目前顯示中的圖片索引</summary>
    public int SelectedIndex;

    /// <summary>是否已解鎖</summary>
    public bool IsUnlock;
}
