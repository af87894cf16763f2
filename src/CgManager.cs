/*
 * Holds the CG table and the viewer panel received through serialized fields, and keeps the set of
 * codes shown in play. Awake publishes the most recently woken manager as Instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>CG管理，提供CG資料與瀏覽視窗的開關</summary>
public class CgManager : MonoBehaviour
{
    public static CgManager Instance { get; private set; }

    /// <summary>CG資料表</summary>
    [SerializeField] private List<CgEntry> cgTable = new List<CgEntry>();

    /// <summary>CG瀏覽視窗</summary>
    [SerializeField] private GameObject cgPanel;

    /// <summary>遊戲中已顯示過的CG代碼</summary>
    public HashSet<string> ShownCgRecord { get; } = new HashSet<string>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// 建立CG資料清單(新的List，不影響資料表)
    /// </summary>
    public List<CgEntry> BuildCgEntries()
    {
        // This is a shallow copy: the list is new, but its CgEntry objects are the table's own.
        return new List<CgEntry>(cgTable);
    }

    /// <summary>
    /// 關閉CG瀏覽視窗
    /// </summary>
    public void HidePanel()
    {
        cgPanel.SetActive(false);
    }
}
