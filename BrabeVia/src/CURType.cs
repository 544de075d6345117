namespace BrabeVia
{
    /// <summary>
    /// Part of a syllable curve: head (the previous syllable's tail), self, tail
    /// </summary>
    public enum CURType
    {
        Head,
        Self,
        Tail
    }
}
