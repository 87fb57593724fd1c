/// <summary>
/// Holds a single file name in a settable property.
/// </summary>
public class DebugFileData
{
    public string Filename { get; set; }
}
