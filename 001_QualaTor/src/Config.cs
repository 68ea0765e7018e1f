/*
 * Shared timing constants; the rotation timer reads RestartInterval as seconds.
 */
namespace QualaTor
{
  public class Config
  {
    public const int RefreshInterval = 60;

    public const int RestartInterval = 30;
  }
}
