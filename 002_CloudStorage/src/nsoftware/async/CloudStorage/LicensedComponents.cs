namespace nsoftware.@async.CloudStorage {
  /// <summary>
  /// The Box component as its licence provider (BoxExtraValues) sees it: the rest of the component
  /// is not in this tree; only the runtime key the provider hands it is.
  /// </summary>
  public partial class Box {
    /// <summary>The licence key the component runs under (set by the licence provider from a saved key).</summary>
    public string RuntimeLicense { get; set; }
  }

  /// <summary>
  /// The OAuth component as its licence provider (OAuthExtraValues) sees it: the rest of the
  /// component is not in this tree; only the runtime key the provider hands it is.
  /// </summary>
  public partial class OAuth {
    /// <summary>The licence key the component runs under (set by the licence provider from a saved key).</summary>
    public string RuntimeLicense { get; set; }
  }
}
