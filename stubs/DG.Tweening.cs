// Stand-in for DOTween (DG.Tweening), not the real package: it only lets `using DG.Tweening;` compile.
namespace DG.Tweening
{
    internal static class DOTweenStandIn { }
}
