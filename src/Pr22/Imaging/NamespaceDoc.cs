namespace Pr22.Imaging {

  //// <summary>
  /// Contains methods which operate on document images.
  /// </summary>
  class NamespaceDoc { }

}
