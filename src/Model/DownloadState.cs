namespace readit.Model
{
    /// <summary>
    /// Where an item's track stands on this device.
    /// </summary>
    public enum DownloadState
    {
        NOT_DOWNLOADED,
        DOWNLOADING,
        DOWNLOADED
    }
}
