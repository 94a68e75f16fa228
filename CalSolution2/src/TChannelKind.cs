/*
 * Calibrated and uncalibrated humidity or temperature channel kinds, plus Dxx, each with an
 * explicit value.
 */
namespace CalSolution2 {
  public enum TChannelKind {
    Cal_Hum = 0,
    Cal_Temp = 1,
    UnCal_Hum = 2,
    UnCal_Temp = 3,
    Dxx = 4
  }
}
