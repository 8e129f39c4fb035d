using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormCreateEmailAccount : Form
    {
        public GmmFormCreateEmailAccount(GmmDataManager argDataManager)
        {
        }
    }
}
