/// <summary>
/// Two modes, numbered 0 and 1: separate source readers or one multi-source reader.
/// </summary>
public enum DepthViewMode
{
    SeparateSourceReaders = 0,
    MultiSourceReader = 1,
}
