/*
 * Plain data holder pairing an optional language with an optional URL.
 */
#nullable enable
namespace PELLERIX.Common;

public class UpdateInfoURL
{
  public string? Language { get; set; }

  public string? URL { get; set; }
}
