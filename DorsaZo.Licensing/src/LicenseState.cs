namespace DorsaZo.Licensing;

/// <summary>The outcome of <see cref="LicenseManager.Evaluate"/>: the kind and the text the app shows for it.</summary>
public sealed record LicenseState(LicenseKind Kind, string StatusText);
