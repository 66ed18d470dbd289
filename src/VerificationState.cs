/// <summary>
/// States of a verification, stored as int values from None (0) to Failed (3).
/// </summary>
public enum VerificationState : int
{
    None = 0,
    Verifying = 1,
    Verified = 2,
    Failed = 3,
}
