/// <summary>
/// What a scan of the working folder found. None is zero, so any match counts as nonzero;
/// Unknown means the folder has not been classified yet.
/// </summary>
public enum ImageKind : int
{
    None = 0,
    MarkerFile = 1,
    KnownExecutable = 2,
    KnownSection = 3,
    EmbeddedSignature = 4,
    Managed = 5,
    Native = 6,
    Win32 = 7,
    Win64 = 8,
    Mixed = 9,
    Unknown = -1,
}
