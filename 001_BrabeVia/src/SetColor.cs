using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// 颜色选择器的回调：预览、确认和取消时都会以当前颜色调用
    /// </summary>
    public delegate void SetColor(Color color);
}
