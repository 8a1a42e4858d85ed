using System.Net.Http;
using System.Net.Http.Json;

namespace DorsaZo.Licensing;

/// <summary>
/// Decides how this install may be used, and activates, deactivates and verifies its license with
/// the license server at the <see cref="HttpClient.BaseAddress"/> its caller sets.
/// </summary>
public sealed class LicenseManager(LicenseOptions options, ILicenseStore store, IClock clock, HttpClient http)
{
    /// <summary>Decides the current <see cref="LicenseKind"/> from the store alone, starting the trial on first launch.</summary>
    public LicenseState Evaluate()
    {
        var now = clock.UtcNow;
        var license = store.ReadLicense();
        if (license is { LastFailureUtc: null })
            return new LicenseState(LicenseKind.Licensed, "Licensed on this PC.");
        if (license?.LastFailureUtc is { } failed && now - failed < options.GracePeriod)
            return new LicenseState(LicenseKind.Grace, $"License verification failed; the app keeps working until {failed + options.GracePeriod:d}.");

        // The earlier of the two commitments counts and is written back to both, so deleting one does
        // not restart the trial; with neither, this is the first launch.
        var file = store.ReadTrialFile();
        var registry = store.ReadTrialRegistry();
        var start = (file is null || registry < file ? registry : file) ?? now;
        if (start != file || start != registry)
            store.WriteTrialStartedAt(start);

        // A clock reading earlier than the trial start has been set back: the trial ends.
        var left = start + options.TrialLength - now;
        if (now < start || left <= TimeSpan.Zero)
            return new LicenseState(LicenseKind.Expired, "The trial has ended.");
        return new LicenseState(LicenseKind.Trial, $"Trial: {Math.Ceiling(left.TotalDays)} days left.");
    }

    /// <summary>Activates <paramref name="key"/> on this machine; never throws.</summary>
    public async Task<LicenseResult> ActivateAsync(string key)
    {
        var reply = await SendAsync("activate", key, null);
        if (reply is { Error: null })
            store.WriteLicense(new LicenseRecord(key, reply.InstanceId ?? "", options.ProductName, clock.UtcNow, null));
        return Result(reply);
    }

    /// <summary>Frees this machine's seat and removes the stored license; the trial stays. Never throws.</summary>
    public async Task<LicenseResult> DeactivateAsync()
    {
        if (store.ReadLicense() is not { } license)
            return new LicenseResult(false, "No license is activated on this PC.", Evaluate());
        var reply = await SendAsync("deactivate", license.Key, license.InstanceId);
        if (reply is { Error: null })
            store.DeleteLicense();
        return Result(reply);
    }

    /// <summary>
    /// Re-checks the stored license with the server. A refusal records the first failure, which
    /// starts the grace period; an unreachable server changes nothing. Never throws.
    /// </summary>
    public async Task<LicenseResult> VerifyAsync()
    {
        if (store.ReadLicense() is not { } license)
            return new LicenseResult(false, "No license is activated on this PC.", Evaluate());
        var reply = await SendAsync("verify", license.Key, license.InstanceId);
        if (reply is not null)
            store.WriteLicense(reply.Error is null
                ? license with { LastSuccessUtc = clock.UtcNow, LastFailureUtc = null }
                : license with { LastFailureUtc = license.LastFailureUtc ?? clock.UtcNow });
        return Result(reply);
    }

    private LicenseResult Result(Reply? reply) => reply is null
        ? new LicenseResult(false, "The license server could not be reached.", Evaluate())
        : new LicenseResult(reply.Error is null, reply.Error is null ? null : reply.Message ?? reply.Error, Evaluate());

    /// <summary>Posts to the server; <see langword="null"/> when it gives no answer.</summary>
    private async Task<Reply?> SendAsync(string action, string key, string? instanceId)
    {
        var request = new Request(key, options.ProductName, options.InstanceName ?? MachineIdentity.InstanceName(), instanceId);
        try
        {
            using var response = await http.PostAsJsonAsync("api/licenses/" + action, request);
            var reply = await response.Content.ReadFromJsonAsync<Reply>() ?? new Reply(null, null, null);
            return response.IsSuccessStatusCode ? reply : reply with { Error = reply.Error ?? response.StatusCode.ToString() };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or NotSupportedException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    private sealed record Request(string Key, string ProductName, string InstanceName, string? InstanceId);

    /// <summary>The server's answer: <see cref="Error"/> is its refusal code, null when it accepted.</summary>
    private sealed record Reply(string? InstanceId, string? Error, string? Message);
}
