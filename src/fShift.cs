/*
 * Assigns each named member a distinct integer, spaced four apart from zero.
 */
namespace Onsite_Server
{
  public enum fShift
  { 
    USA = 0,
    CDS = 4,
    WDSF = 8,
    NDCA = 12,
    CDF = 16,
    WDC = 20,
    AAU = 24,
  }
}
