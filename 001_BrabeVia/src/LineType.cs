namespace BrabeVia
{
    /// <summary>
    /// 虚线的方向
    /// </summary>
    public enum LineType
    {
        Horizontal,
        Vertical
    }
}
