/// <summary>
/// Contract for objects that write their output through a supplied IndentedWriter.
/// </summary>
internal interface IVersionProcessor
{
    void Process(IndentedWriter writer);
}
