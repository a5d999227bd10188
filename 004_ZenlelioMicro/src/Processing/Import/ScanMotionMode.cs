/*
 * Names scan motion patterns numbered from 1, so Meander is 2 and the default value 0 matches
 * neither member.
 */
namespace Zenlelio.Micro.Processing.Import
{
  public enum ScanMotionMode
  {
    Comb = 1,
    Meander,
    DoubleMeander,
  }
}
