/*
 * Change-notifying contract for a log view model, exposing its main-view-model link, recording
 * flag and log settings.
 */
using static CalSolution2.TVmLog;

namespace CalSolution2 {
  public interface ITVmLog : System.ComponentModel.INotifyPropertyChanged {
    ITVmMain IVmMain { get; set; }
    bool Recording { get; set; }
    TPersLogSettings LogSettings { get; }
  }
}
