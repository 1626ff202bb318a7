/*
 * Network check results with explicit numeric codes, skipping 3 and 4.
 */
using System.Windows;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

public enum NetworkCheckStatus
{
    WireDisConnected = 0,
    OnLine = 1,
    WiFi = 2,
    FourG = 5,
    Error = 6,
}
