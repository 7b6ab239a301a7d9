namespace Pr22.Util {
  /// <summary>A quadrangle given by its four corners.</summary>
  public struct Frame {
    /// <summary>
    /// The four corners are separate points. Nothing requires them to form a rectangle.
    /// </summary>
    public int x1, y1, x2, y2, x3, y3, x4, y4;
  }
}
