/*
 * Outlines a target UI element with a rectangle that follows it each frame until an optional
 * condition clears the target. SetTarget stores both, and Update fits the rectangle over the
 * target while one is set and scales it to zero otherwise.
 */
using UnityEngine;

public class IngameTutorialFrame : MonoBehaviour
{
    [SerializeField] private RectTransform Rectangle = null;

    public RectTransform targetObject { get; private set; }

    private System.Func<bool> clearTargetCondition = null;


    private Vector3[] corners = new Vector3[4];

    void Update()
    {
        if (targetObject != null)
        {
            Rectangle.localScale = Vector3.one;
            SetRectangleShape();

            if(clearTargetCondition != null)
            {
                // The condition is checked after placing the rectangle, so the outline still shows
                // on the frame it turns true and hides on the next Update.
                if(clearTargetCondition.Invoke() == true)
                {
                    targetObject = null;
                }
            }
        }
        else
        {
            Rectangle.localScale = Vector3.zero;
        }
    }

    private void SetRectangleShape()
    {
        targetObject.GetWorldCorners(corners);

        Vector2 minDistance = corners[0];
        Vector2 maxDistance = corners[0];

        for (int c = 1; c < corners.Length; ++c)
        {
            minDistance = Vector2.Min(minDistance, corners[c]);
            maxDistance = Vector2.Max(maxDistance, corners[c]);
        }

        // Dividing by screen size treats world coordinates as screen pixels: corners from x 200 to
        // 600 on a 1000-pixel screen give anchors 0.2 to 0.6.
        minDistance = new Vector2(minDistance.x / Screen.width, minDistance.y / Screen.height);
        maxDistance = new Vector2(maxDistance.x / Screen.width, maxDistance.y / Screen.height);

        Rectangle.anchorMin = minDistance;
        Rectangle.anchorMax = maxDistance;
    }

    public void SetTarget(RectTransform _target, System.Func<bool> _clearCondition = null)
    {
        targetObject = _target;
        clearTargetCondition = _clearCondition;

        if (targetObject == null)
        {
            Rectangle.localScale = Vector3.zero;
        }
    }
}
