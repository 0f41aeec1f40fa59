// Stand-in for GoKit's Transform tween extensions (Prime31 GoKit): scaleTo runs as an iTween scale tween.
using UnityEngine;

public static class GoKitTweenExtensions
{
    public static void scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative)
    {
        iTween.ScaleTo(self.gameObject, iTween.Hash("scale", isRelative ? self.localScale + endValue : endValue, "time", duration));
    }
}
