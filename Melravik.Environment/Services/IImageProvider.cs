using System;
using System.Windows.Media;

namespace Melravik.Environment.Services
{
  /// <summary>
  /// Provides a common interface for retrieving an <see cref="ImageSource"/>
  /// based on a key.
  /// </summary>
  public interface IImageProvider
  {
    /// <summary>
    /// Contract lists no behavior for null or unknown keys.
    /// </summary>
    ImageSource GetImage(String key);
  }
}
