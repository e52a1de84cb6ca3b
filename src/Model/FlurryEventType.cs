namespace readit.Model
{
    /// <summary>
    /// Analytics events; FlurryMediator names each one.
    /// </summary>
    public enum FlurryEventType
    {
        USER_ACTION,
        EVENT_APP_STARTED,
        EVENT_LOGIN_SUCCESSED,
        EVENT_PAGE_VIEWED,
        EVENT_TRACK_DOWNLOADED,
        EVENT_TRACK_DOWNLOAD_FAILED,
        EVENT_CHANGE_LANGUAGE,
        EVENT_CHANGE_CATALOG
    }
}
