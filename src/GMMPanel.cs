/*
 * Base user control whose virtual initPanel hook takes the data manager and does nothing here.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GMMPanel : UserControl
    {
        public virtual void initPanel(GmmDataManager argDataManager)
        {
        }
    }
}
