namespace DorsaZo.Licensing;

/// <summary>
/// The DorsaZo End User License Agreement. One document shared by every
/// product, so user acceptance happens once per machine, not once per app:
/// the store records acceptance in a single well-known location.
/// </summary>
public static class Eula
{
    /// <summary>The agreement text shown to (and accepted by) the user.</summary>
    public const string Text =
        "DorsaZo End User License Agreement\n\n" +
        "This software is licensed, not sold. By accepting, you agree to these terms.\n\n" +
        "1. Grant. DorsaZo grants you a personal, non-exclusive, non-transferable license to install and use this application on the number of devices included with your license key.\n\n" +
        "2. Trial. You may use the application without a license key for 14 days from the first launch on this PC. When the trial ends, the main action stays unavailable until you activate a valid license key.\n\n" +
        "3. Restrictions. You may not rent, sublicense, or redistribute the application. You may not reverse engineer it except where applicable law forbids that restriction.\n\n" +
        "4. Ownership. DorsaZo retains all rights in the application. Third-party components remain under their own licenses, listed in THIRD-PARTY-NOTICES.txt.\n\n" +
        "5. Disclaimer. The software is provided \"as is\", without warranty of any kind. DorsaZo is not liable for damages arising from use of the software, to the extent permitted by law.\n\n" +
        "6. Termination. This license ends if you breach it. You can deactivate this PC from inside the app to free a seat for another device.";
}
