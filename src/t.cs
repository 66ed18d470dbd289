/// <summary>
/// Reports the download of a launcher update into a progress dialog.
/// </summary>
internal sealed class t
{
    private readonly ProgressDialog dialog;

    internal t(ProgressDialog dialog)
    {
        this.dialog = dialog;
    }

    /// <summary>
    /// A response without a length reports nothing.
    /// </summary>
    internal void Report(long received, long total)
    {
        if (total > 0)
        {
            dialog.Progress = received * 100d / total;
        }
    }
}
