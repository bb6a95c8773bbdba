namespace Tvsu.Beans
{
    public enum UpdateStatus
    {
        CANDIDATE = 0,
        PICK_LIST = 1,
        TO_INSTALL = 2,
        INSTALL_SUCCESSFUL = 3,
        INSTALL_FAILED = 4,
        EXPIRED = 5,
        DEFERRED = 6,
        NOT_SUPPORTED = 7,
        DECLINED = 8,
        INSTALL_PENDING = 9,
        INSTALL_UNDEFINED = 10,
        INSTALL_AFTER_REBOOT = 11,
        INSTALL_PAUSE_CANCEL = 12,
        INSTALL_PAUSE_CANCEL_DEFERRED = 13,
        DOWNLOAD_FAILED = 14,
        CANCELED = 15,
        INIT = CANDIDATE,
        DOWNLOAD_PENDING = PICK_LIST
    }
}
