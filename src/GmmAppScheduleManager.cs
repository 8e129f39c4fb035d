using System;

namespace TormeRa
{
    class GmmAppScheduleManager
    {
        public GmmAppScheduleManager(GmmDataManager argDataManager)
        {
        }

        public void open()
        {
        }

        public void close()
        {
        }

        public void setNextUpgradeCheckEnabled(bool argEnabled)
        {
        }

        public void setNextUpgradeCheck(DateTime argTime)
        {
        }
    }
}
