using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormResetPassword : Form
    {
        public GmmFormResetPassword(string argUsername, string argTempPassword)
        {
        }
    }
}
