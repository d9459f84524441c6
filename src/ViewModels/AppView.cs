using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DalsaNex.Core.DeviceModels;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualBasic;

namespace DalsaNex.ViewModels;

public enum AppView
{
    Dashboard,
    Calibration,
    Tutorial,
    Settings
}
