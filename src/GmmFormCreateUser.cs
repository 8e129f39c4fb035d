using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormCreateUser : Form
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
