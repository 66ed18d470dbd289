/// <summary>
/// What a scan of the working folder found. None is zero, so any match counts as nonzero;
/// Unknown means the folder has not been classified yet. The crash report names the same six
/// values otherwise.
/// </summary>
public enum ImageKind : int
{
    None = 0,
    MarkerFile = 1,
    KnownExecutable = 2,
    KnownSection = 3,
    EmbeddedSignature = 4,
    Unknown = -1,
    Managed = Unknown,
    Native = MarkerFile,
    Win32 = KnownExecutable,
    Win64 = KnownSection,
    Mixed = EmbeddedSignature,
}
