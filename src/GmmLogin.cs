using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmLogin : Form
    {
        public string getUsername()
        {
            return "";
        }

        public string getPassword()
        {
            return "";
        }
    }
}
