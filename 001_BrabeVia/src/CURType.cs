namespace BrabeVia
{
    /// <summary>
    /// 音节曲线的部分：头部（前一个音节的尾）、自身、尾部
    /// </summary>
    public enum CURType
    {
        Head,
        Self,
        Tail
    }
}
