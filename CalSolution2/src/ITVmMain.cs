/*
 * Change-notifying contract for the main view model, exposing commands, job and recording status,
 * a job counter, persisted parameters, sensor channels, the selected channel view with its log
 * data, and the log and calibration view models.
 */
using nLnSCh;
using System.ComponentModel;
using UserControlsLib;
using UtilsStandard;
using static CalSolution2.TVmCal;
using static CalSolution2.TVmLog;
using static CalSolution2.TVmMain;

namespace CalSolution2 {
  public interface ITVmMain : INotifyPropertyChanged {
    TCommands Cmds { get; }

    UcDutChannelView[] DutChannelViewsGetActive();

    bool IsNoJobAndNoRecording { get; }
    bool IsNoJobRunning { get; }


    UtilsStandard.TRunningJobCounter JobCounter { get; }

    TPersistentParameters PersPars { get; }

    TDataLogSens LogDataFromSelectedDutChannelView { get; }

    UcDutChannelView SelectedDutChannelView { get; }

    TSensChannel[] SensChannels { get; }

    TVmLog LogVm { get; }
    TVmCal CalVm { get; }
  }
}
