namespace BrabeVia
{
    /// <summary>
    /// 读音库的语言（LSD.GetLanguage）
    /// </summary>
    public enum Language
    {
        CHN,
        JPN
    }
}
