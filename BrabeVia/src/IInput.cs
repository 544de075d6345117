namespace BrabeVia
{
    /// <summary>
    /// A tool whose keyboard shortcuts pause while a text field has focus. OnInput sets IsInput
    /// when its field gains focus and clears it when editing ends.
    /// </summary>
    public interface IInput
    {
        bool IsInput { get; set; }
    }
}
