namespace BrabeVia
{
    /// <summary>
    /// Language of a dictionary (LSD.GetLanguage)
    /// </summary>
    public enum Language
    {
        CHN,
        JPN
    }
}
