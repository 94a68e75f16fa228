/*
 * Statistic selectors numbered zero through four, with Act first and StdDev last.
 */
namespace CalSolution2 {
  public enum TStatValCv {
    Act=0,
    Min=1,
    Max=2,
    Aver=3,
    StdDev=4
  }
}
