/*
 * Snaps a horizontal ScrollRect to one of count + 1 evenly spaced positions, 0/count through
 * count/count, after a drag ends or on request. A drag that stops inside the range is animated to
 * the nearest index, or to the next index in the flick's direction if it is fast. The finished
 * index is reported through onEndSnap. The snap coroutine is stored so a new drag or a new request
 * can stop one already running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

[RequireComponent (typeof(ScrollRect))]
public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    ScrollRect scrollRect;
    Coroutine snapCoroutine;

    /// <summary> Number of contents.</summary> 
    public int count = 1;

    /// <summary> Required time.</summary> 
    public float duration = 1f;

    /// <summary> If the speed of exceeding this value, I will move to the contents of the current direction. </summary> 
    public float velocity = 500;

    /// <summary> Animation curve for movement.</summary> 
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary> Occurs when starting to drag.</summary> 
    public UnityEngine.Events.UnityEvent onBeginDrag = new UnityEngine.Events.UnityEvent();

    /// <summary> Occurred when you have been selected one of the content to finish the drag. <para> Int: content number</para></summary> 
    public IntUnityEvent onEndSnap = new IntUnityEvent();

    /// <summary>
    /// scrollRect is assigned here, so SnapByDiff and SetToIndex need Start to have run first.
    /// </summary>
    void Start() {
        scrollRect = GetComponent<ScrollRect>();
    }

    public void OnBeginDrag(PointerEventData eventData) {
        onBeginDrag.Invoke();
        if (snapCoroutine != null) {
            StopCoroutine(snapCoroutine);
            snapCoroutine = null;
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        // At either edge no animation is needed, and the index is reported at once as 0 or count.
        if(0 < scrollRect.horizontalNormalizedPosition && scrollRect.horizontalNormalizedPosition < 1)
            snapCoroutine = StartCoroutine(Snap());
        else
        {
            int index = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count);
            onEndSnap.Invoke(index);
        }
    }

    IEnumerator Snap() {

        float from = scrollRect.horizontalNormalizedPosition;
        float to = 0;
        float t = 0;
        float v = scrollRect.velocity.x;

        int toindex = 0;
        // A flick faster than velocity picks the neighbor index in its direction. Example: with
        // count 4 at position 0.6, which is 2.4, positive x velocity floors to 2, negative
        // velocity rounds up to 3, and a slow release rounds to 2.
        if (Mathf.Abs(v) > velocity) {
            if (v > 0) {
                toindex = Mathf.FloorToInt(from * count);
            } else {
                toindex = Mathf.CeilToInt(from * count);
            }
        } else {
            toindex = Mathf.RoundToInt(from * count);
        }
        to = toindex / (float)count;
        while (t < 1) {
            // t advances so the move takes duration seconds; the last step can carry t slightly
            // past 1 into curve.Evaluate.
            t += Time.deltaTime / duration;
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, to, curve.Evaluate(t));
            yield return new WaitForEndOfFrame();
        }
        onEndSnap.Invoke(toindex);
    }

    public void SnapByDiff(int indexdiff) {
        int currindex = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count);
        int newindex = currindex + indexdiff;
        // Indices from 0 to count inclusive are valid; out-of-range requests are ignored.
        if (newindex >= 0 && newindex <= count) {
            if (snapCoroutine != null) {
                StopCoroutine(snapCoroutine);
            }
            snapCoroutine = StartCoroutine(SnapTo(newindex));
        }
    }

    IEnumerator SnapTo(int toindex) {
        float from = scrollRect.horizontalNormalizedPosition;
        float to = toindex / (float)count;
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime / duration;
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, to, curve.Evaluate(t));
            yield return new WaitForEndOfFrame();
        }
        onEndSnap.Invoke(toindex);
    }

    public void SetToIndex(int toindex) {
        // Jumps without animation and reports the index at once.
        scrollRect.horizontalNormalizedPosition = toindex / (float)count;
        onEndSnap.Invoke(toindex);
    }

}
