namespace ACR.JR2K
{
    /// <summary>
    /// What the start screen (TRJRSplash) closed with.
    /// </summary>
    public enum TRJRResults
    {
        DisplayAGraph = 2,
        DownLoadFromNewLogger = 3,
        SelectedANewLogger = 4
    }
}
