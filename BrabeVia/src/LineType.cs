namespace BrabeVia
{
    /// <summary>
    /// Direction of a dotted line
    /// </summary>
    public enum LineType
    {
        Horizontal,
        Vertical
    }
}
