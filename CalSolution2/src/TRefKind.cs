/*
 * Reference kinds: a user reference or one of eight SAL-named references.
 */
namespace CalSolution2 {
  public enum TRefKind {
    UserReference,
    SAL6,
    SAL11,
    SAL33,
    SAL53,
    SAL75,
    SAL84,
    SAL90,
    SAL97
  }
}
