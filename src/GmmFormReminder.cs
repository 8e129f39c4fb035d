using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormReminder : Form
    {
    }
}
