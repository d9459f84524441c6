/*
 * Names the views the application switches between.
 */
namespace DalsaNex.ViewModels;

public enum AppView
{
    Dashboard,
    Calibration,
    Tutorial,
    Settings
}
