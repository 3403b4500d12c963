using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ServiceProcess;
using Microsoft.Win32;

namespace TelroTor
{
}
