/*
 * Internal read-only key contracts: IKey with a long, IKey32 with an int.
 */
namespace Zenlelio.Micro.Analyzing.Interfaces
{
  interface IKey
  {
    long Key { get; }
  }
  interface IKey32
  {
    int Key { get; }
  }
}
