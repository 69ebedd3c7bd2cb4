using System.Xml.Serialization;

namespace Core.DAL.JsonModel
{
    public enum SyncStatusType
    {
        /**
         * pull
         */
        PULL,

        /**
         * push
         */
        PUSH,

        /**
         * already sync
         */
        ALREADY_SYNC,

        /**
         * more than windows size, use push all
         */
        PUSH_ALL,

        /**
         * more than windows size use pull all
         */
        PULL_ALL,

        /**
         * Still out of sync but actually sync
         */
        ALREADY_SYNC_ALL,
    }
}
