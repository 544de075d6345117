// Stand-in for the game engine (UnityEngine): a component that can be enabled and disabled (here always enabled).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        public bool isActiveAndEnabled => !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
