/*
 * Selects whether the conversion target is reference humidity or reference temperature.
 */
namespace CalSolution2 {
  public enum TRefInputCnvTargetKind {
    RefHum,
    RefTemp
  }
}
