// Stand-in for the game engine (UnityEngine): group alpha and input blocking for a UI subtree (values kept only).
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
    }
}
