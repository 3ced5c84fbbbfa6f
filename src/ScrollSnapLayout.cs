/*
 * Arranges the children as pages of a grid once they exist, then widens this container to hold all
 * pages side by side and tells the ScrollSnap how many pages follow the first. Each page is as
 * wide as the scrollSnap viewport and holds dimension.x columns by dimension.y rows.
 */
using UnityEngine;
using System.Collections;


public class ScrollSnapLayout : MonoBehaviour {

    public Vector2 dimension;
    public Vector2 spacing;
    public Vector2 padding;
    public RectTransform scrollSnap;


    private IEnumerator Start() {

        // Waits frame by frame until children appear, because the layout is computed only once.
        while (transform.childCount == 0) {
            yield return null;
        }


        var rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(0, 0);


        Vector2 size = new Vector2();
        // The viewport is split after padding on both sides and the gaps between cells, e.g. width
        // 800, padding 20, 3 columns and spacing 10 give (800 - 40 - 20) / 3 ≈ 246.7.
        size.x = (scrollSnap.rect.width - 2 * padding.x - (dimension.x - 1) * spacing.x) / (dimension.x);
        size.y = (scrollSnap.rect.height - 2 * padding.y - (dimension.y - 1) * spacing.y) / (dimension.y);


        int count = 0;
        int offset = (int)dimension.x * (int)dimension.y;
        foreach (RectTransform child in transform) {
            child.anchorMin = new Vector2(0, 1);
            child.anchorMax = new Vector2(0, 1);
            child.pivot = new Vector2(0, 1);


            // For a 3x2 grid (offset 6), child 7 gets column 1, page 1 and row 0, so it sits one
            // full viewport width to the right of child 1.
            int xi = count%(int)dimension.x;
            int yi = count/(offset);
            int posOffset = (count%offset)/((int)dimension.x);
            ++count;

            child.anchoredPosition = new Vector2(padding.x + (xi) * (size.x + spacing.x) + yi * scrollSnap.rect.width, -padding.y - (posOffset) * (size.y + spacing.y));
            SetSize(child, size);
        }


        size = scrollSnap.rect.size;
        // Page count is ceil(childCount / offset), e.g. 7 children with 6 cells per page give (6 /
        // 6) + 1 = 2 pages; the ScrollSnap count below is that minus one.
        size.x *= ((transform.childCount - 1) / offset) + 1;
        SetSize(rt, size);
        scrollSnap.GetComponent<ScrollSnap>().count = (transform.childCount - 1) / offset;
    }


    // Set the size of the RectTransform WITHOUT considering whether its anchors are apart or not.
    private void SetSize(RectTransform rt, Vector2 size) {
        // The size difference is split between offsetMin and offsetMax by the pivot, so with the
        // top-left pivot set above the top-left corner stays fixed.
        var offset = size - rt.rect.size;
        rt.offsetMin = rt.offsetMin - new Vector2(offset.x * rt.pivot.x, offset.y * rt.pivot.y);
        rt.offsetMax = rt.offsetMax + new Vector2(offset.x * (1 - rt.pivot.x), offset.y * (1 - rt.pivot.y));
    }
}
